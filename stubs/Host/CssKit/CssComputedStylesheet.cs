// Stand-in for the host's computed stylesheet and stylesheet cache (TELTATRO.CssKit, TELTATRO.HtmlKit),
// written from the plug-in's calls: several sheets merged into one ruleset per selector.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;

namespace TELTATRO.CssKit
{
	public class CssStylesheetLink
	{
		public CssStylesheetLink(IUrl url)
		{
			Url = url;
		}

		public IUrl Url { get; private set; }
	}

	public class CssStylesheetLinkList : List<CssStylesheetLink>
	{
	}

	/// <summary>
	/// The cascade of several sheets: every selector of their top-level rulesets once, in the order
	/// first met, with its declarations merged property by property (later wins unless the earlier
	/// is !important and the later is not). At-rules and comments are left out.
	/// </summary>
	public class CssComputedStylesheet
	{
		List<string> mSelectors = new List<string>();
		Dictionary<string, List<CssDeclarationItem>> mDeclarations = new Dictionary<string, List<CssDeclarationItem>>();

		/// <summary>Loads the linked sheets in list order; a sheet that does not load adds nothing.</summary>
		public void Compute(CssStylesheetLinkList links)
		{
			mSelectors.Clear();
			mDeclarations.Clear();
			foreach (CssStylesheetLink link in links)
			{
				CssStylesheet sheet = new CssStylesheet();
				if (!sheet.TryLoad(link.Url))
					continue;
				foreach (CssRulesetItem rule in sheet.Items.OfType<CssRulesetItem>())
				{
					foreach (CssSelectorItem selector in rule.Selectors)
					{
						if (!mDeclarations.TryGetValue(selector.Text, out List<CssDeclarationItem> declarations))
						{
							declarations = new List<CssDeclarationItem>();
							mDeclarations.Add(selector.Text, declarations);
							mSelectors.Add(selector.Text);
						}
						foreach (CssDeclarationItem declaration in rule.Declarations)
						{
							int index = declarations.FindIndex(x => x.Property.EqualsIgnoreCase(declaration.Property));
							if (index < 0)
								declarations.Add(declaration);
							else if (declaration.Important || !declarations[index].Important)
								declarations[index] = declaration;
						}
					}
				}
			}
		}

		/// <summary>The computed sheet as UTF-8 CSS text, one ruleset a line.</summary>
		public MemoryStream Export()
		{
			StringBuilder text = new StringBuilder();
			foreach (string selector in mSelectors)
				text.Append(CssRulesetItem.Format(selector, mDeclarations[selector])).Append("\r\n");
			return new MemoryStream(new UTF8Encoding(false).GetBytes(text.ToString()));
		}
	}
}

namespace TELTATRO.HtmlKit
{
	/// <summary>Loaded sheets by the URL they were loaded from; the last one set for a URL wins.</summary>
	public class CssStylesheetCache
	{
		Dictionary<string, CssStylesheet> mSheets = new Dictionary<string, CssStylesheet>(StringComparer.OrdinalIgnoreCase);

		public void Set(CssStylesheet sheet)
		{
			mSheets[sheet.Url != null ? sheet.Url.ToString() : ""] = sheet;
		}
	}

	public static class TopicConverter
	{
		/// <summary>
		/// Meant to take a legacy editor's own styles out of a sheet's tokens. Nothing in the plug-in
		/// tells which styles those are, so the tokens are left as they are.
		/// </summary>
		public static void RemoveiWriteStyles(ref CssTokenCollection tokens)
		{
		}
	}
}
