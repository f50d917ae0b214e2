using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace branoRo.DNN.Modules.UrlMaster
{
	/// <summary>
	/// Adds the scripts and stylesheets of a provider's settings control to the end of the page
	/// header, each once per page (keyed by its name).
	/// </summary>
	public static class ScriptController
	{
		public enum ScriptInjectOrder
		{
			e_Default
		}

		public enum CssInjectOrder
		{
			f_Last
		}

		/// <summary>
		/// Adds jQuery and, when asked, jQuery UI, from the public CDN.
		/// </summary>
		public static void InjectjQueryLibary(Page page, bool includejQueryUI, bool uncompressed)
		{
			string suffix = uncompressed ? ".js" : ".min.js";
			InjectJsLibrary(page, "jquery", "http://ajax.googleapis.com/ajax/libs/jquery/1/jquery" + suffix, uncompressed, ScriptInjectOrder.e_Default);
			if (includejQueryUI)
			{
				InjectJsLibrary(page, "jqueryUI", "http://ajax.googleapis.com/ajax/libs/jqueryui/1.8/jquery-ui" + suffix, uncompressed, ScriptInjectOrder.e_Default);
			}
		}

		public static void InjectJsLibrary(Page page, string name, string lib, bool uncompressed, ScriptInjectOrder order)
		{
			if (page.Header != null && page.Header.FindControl(name) == null)
			{
				HtmlGenericControl script = new HtmlGenericControl("script");
				script.ID = name;
				script.Attributes.Add("src", lib);
				script.Attributes.Add("type", "text/javascript");
				page.Header.Controls.Add(script);
			}
		}

		public static void InjectCssReference(Page page, string name, string file, bool inHeader, CssInjectOrder order)
		{
			if (page.Header != null && page.Header.FindControl(name) == null)
			{
				HtmlLink cssFile = new HtmlLink();
				cssFile.ID = name;
				cssFile.Href = file;
				cssFile.Attributes.Add("rel", "stylesheet");
				cssFile.Attributes.Add("type", "text/css");
				page.Header.Controls.Add(cssFile);
			}
		}

		/// <summary>
		/// Adds the stylesheet of the jQuery UI tabs and, when given, a theme stylesheet.
		/// </summary>
		public static void InjectjQueryTabsCss(Page page, string tabsCssFile, string themeCssFile)
		{
			InjectCssReference(page, "ui-tabs", tabsCssFile, true, CssInjectOrder.f_Last);
			if (themeCssFile != null)
			{
				InjectCssReference(page, "jqueryUiTheme", themeCssFile, true, CssInjectOrder.f_Last);
			}
		}
	}
}
