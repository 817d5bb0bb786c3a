// Stand-in for the host framework's dialog values (TELTATRO.AppKit): the property bag that wizard pages
// share, the path of a bound control's value in it, and the editor a wizard opens its result in.
using System.Collections.Generic;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	/// <summary>The host's editor that opened a dialog; it opens the dialog's result.</summary>
	public interface IEditor
	{
		void Open(Url url);
	}

	/// <summary>The key of a value in a PropertyBag, e.g. "attribute_Source" for sync_attribute_Source.</summary>
	public class DialogPropertyPath
	{
		public const char Delimiter = '/';

		public DialogPropertyPath(string path)
		{
			Path = path;
		}

		public string Path { get; private set; }

		public override string ToString()
		{
			return Path;
		}
	}

	/// <summary>Named values of a dialog tree; a missing name reads as null.</summary>
	public class PropertyBag
	{
		readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

		public PropertyBag(char delimiter)
		{
			Delimiter = delimiter;
		}

		public char Delimiter { get; private set; }

		public object this[string path]
		{
			get
			{
				object value;
				return mValues.TryGetValue(path, out value) ? value : null;
			}
			set { mValues[path] = value; }
		}

		public object this[DialogPropertyPath path]
		{
			get { return this[path.Path]; }
			set { this[path.Path] = value; }
		}

		public bool Contains(string path)
		{
			return mValues.ContainsKey(path);
		}

		public string GetString(string path)
		{
			object value = this[path];
			return value == null ? null : value.ToString();
		}

		/// <summary>A bool, or the text "true"/"false"; anything else gives the default.</summary>
		public bool GetBoolean(string path, bool defaultValue)
		{
			object value = this[path];
			bool result;
			if (value is bool)
				return (bool)value;
			return value != null && bool.TryParse(value.ToString(), out result) ? result : defaultValue;
		}
	}
}
