// Stand-in for the host's stylesheet link manager (TELTATRO.CssKit), written from the plug-in's calls:
// finds the links of a sheet (url(...) and @import) and rewrites them in place in its tokens.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.CssKit
{
	public class CssLinkManager : IDisposable
	{
		static readonly Regex NotLocal = new Regex(@"^([A-Za-z][A-Za-z0-9+.\-]*:|//|#)");

		CssTokenCollection mTokens;
		bool mOwnsTokens;
		List<CssToken> mLinkTokens = new List<CssToken>();
		UrlList mLinks = new UrlList();

		CssLinkManager(CssTokenCollection tokens, bool ownsTokens)
		{
			mTokens = tokens;
			mOwnsTokens = ownsTokens;
		}

		/// <summary>Reads and tokenises the file (a missing file has no links); links resolve against its folder.</summary>
		public static CssLinkManager Create(IUrl url)
		{
			CssTokenCollection tokens = url.DoesFileExist() ? CssTokenCollection.Create(url, new NameTable()) : new CssTokenCollection("", null, url);
			tokens.Parse();
			return new CssLinkManager(tokens, true);
		}

		/// <summary>Works on parsed tokens owned by the caller.</summary>
		public static CssLinkManager Create(CssTokenCollection tokens)
		{
			return new CssLinkManager(tokens, false);
		}

		/// <summary>The folder links resolve against; when null, the sheet's own folder.</summary>
		public IUrl BaseUrl { get; set; }

		public CssTokenCollection TokenCollection
		{
			get { return mTokens; }
		}

		/// <summary>The local files the sheet links to, each once, as new Urls resolved at Parse.</summary>
		public UrlList Links
		{
			get { return mLinks; }
		}

		/// <summary>
		/// Finds the link tokens: every url(...) and the string after @import. Links to other
		/// hosts, data: URLs and bare fragments are left out and never rewritten.
		/// </summary>
		public void Parse()
		{
			mLinkTokens.Clear();
			mLinks.Clear();
			IUrl folder = BaseUrl ?? (mTokens.Url != null ? mTokens.Url.ToFolder() : null);
			for (int i = 0; i < mTokens.Count; i++)
			{
				CssToken token = mTokens[i];
				if (token.Type == CssTokenType.AtKeyword && token.Value.EqualsIgnoreCase("@import"))
				{
					while (i + 1 < mTokens.Count && mTokens[i + 1].IsTrivia)
						i++;
					if (i + 1 >= mTokens.Count || mTokens[i + 1].Type != CssTokenType.String)
						continue;
					token = mTokens[++i];
				}
				else if (token.Type != CssTokenType.Url)
					continue;
				string value = token.Value.Trim();
				if (value.Length == 0 || NotLocal.IsMatch(value))
					continue;
				mLinkTokens.Add(token);
				Url link = new Url(value);
				mLinks.AddUnique(folder != null ? link.ToAbsolute(folder) : link);
			}
		}

		/// <summary>Rewrites each link to its bare file name (keeping a fragment).</summary>
		public void ToFileNameOnlyLinks()
		{
			foreach (CssToken token in mLinkTokens)
			{
				Url link = new Url(token.Value.Trim());
				token.Value = link.Name + link.Fragment;
			}
		}

		/// <summary>Rewrites each link whose extension is listed to the base folder plus its file name.</summary>
		public void ToAbsoluteLinks(IUrl baseUrl, StringList extensions)
		{
			foreach (CssToken token in mLinkTokens)
			{
				Url link = new Url(token.Value.Trim());
				if (link.HasExtensionIn(extensions))
					token.Value = baseUrl.AddFile(link.Name) + link.Fragment;
			}
		}

		public void Dispose()
		{
			if (mOwnsTokens)
				mTokens.Dispose();
		}
	}
}
