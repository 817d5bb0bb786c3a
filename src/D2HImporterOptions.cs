/*
 * Defines a helper that forwards string lookups to StringManager under the type S, and an options
 * class with two boolean flags.
 */
using TELTATRO.CoreKit;
using TELTATRO.LexiconKit;
using TELTATRO.HtmlKit;
using TELTATRO.XmlKit;
using TELTATRO.CatapultProjectKit;
using System.Windows.Forms;
using TELTATRO.CssKit;

namespace TELTATRO.CatapultD2HImportKit {
    /// <summary>
    /// Every method passes typeof(S) to StringManager and hands id and s through unchanged.
    /// </summary>
    internal abstract class S : StringManager {
        public static string Get( int id, string s ) {
            return StringManager.Get( typeof( S ), id, s );
        }

        /// <summary>
        /// This overload also forwards the langs list.
        /// </summary>
        public static string Get( StringList langs, int id, string s ) {
            return StringManager.Get( langs, typeof( S ), id, s );
        }

        public static string GetSL( int id, string s ) {
            return StringManager.GetSL( typeof( S ), id, s );
        }
    }

    public class D2HImporterOptions {
        public D2HImporterOptions() {
        }

        /// <summary>
        /// Auto-properties default to false, since the constructor sets nothing.
        /// </summary>
        public bool RelatedTopics { get; set; }
        public bool LinksAsXrefs { get; set; }
    }
}
