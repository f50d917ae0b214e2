using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;

namespace branoRo.DNN.Modules.UrlMaster
{
	/// <summary>
	/// Base of the module friendly url providers registered in the moduleFriendlyUrl section of
	/// web.config. A provider is created for one portal: the attributes of its
	/// portals/portal[@portalId] node override the provider's own attributes, and the isActive and
	/// tabIds attributes of the portal nodes say where it runs.
	/// </summary>
	[Serializable()]
	public abstract class ModuleFriendlyUrlProvider
	{
		private string _name;
		private NameValueCollection _attributes;
		private int _portalId;
		private List<int> _tabIds;
		private List<int> _portalIds;

		protected ModuleFriendlyUrlProvider(string name, NameValueCollection attributes, int portalId)
		{
			_name = name;
			_attributes = attributes;
			_portalId = portalId;
			_tabIds = new List<int>();
			_portalIds = new List<int>();

			XmlNodeList portalNodes = GetPortalSettingsNodes(name);
			if (portalNodes == null || portalNodes.Count == 0)
			{
				// a provider with no portal settings runs for every page of the portal it was made for
				_portalIds.Add(portalId);
				return;
			}
			foreach (XmlNode portalNode in portalNodes)
			{
				int nodePortalId;
				XmlAttribute portalAttr = portalNode.Attributes["portalId"];
				if (portalAttr == null || !int.TryParse(portalAttr.Value, out nodePortalId))
				{
					continue;
				}
				XmlAttribute activeAttr = portalNode.Attributes["isActive"];
				bool active;
				if (activeAttr == null || !bool.TryParse(activeAttr.Value, out active) || active)
				{
					_portalIds.Add(nodePortalId);
				}
				if (nodePortalId != portalId)
				{
					continue;
				}
				foreach (XmlAttribute attr in portalNode.Attributes)
				{
					if (attr.Name == "portalId" || attr.Name == "isActive")
					{
						continue;
					}
					if (attr.Name == "tabIds")
					{
						foreach (string strTabId in attr.Value.Split(','))
						{
							int tabId;
							if (int.TryParse(strTabId, out tabId) && !_tabIds.Contains(tabId))
							{
								_tabIds.Add(tabId);
							}
						}
					}
					else if (attributes != null)
					{
						attributes[attr.Name] = attr.Value;
					}
				}
			}
		}

		/// <summary>
		/// The portals/portal nodes of the provider's entry in web.config's moduleFriendlyUrl
		/// section, or null when there is no such entry.
		/// </summary>
		private static XmlNodeList GetPortalSettingsNodes(string name)
		{
			string webconfigPath = Path.Combine(Globals.ApplicationMapPath, "web.config");
			if (!File.Exists(webconfigPath))
			{
				return null;
			}
			XmlDocument webconfigXml = new XmlDocument();
			webconfigXml.XmlResolver = null;
			webconfigXml.Load(webconfigPath);
			foreach (XmlNode providerNode in webconfigXml.SelectNodes("/configuration/dotnetnuke/moduleFriendlyUrl/providers/add"))
			{
				if (providerNode.Attributes["name"] != null && providerNode.Attributes["name"].Value == name)
				{
					return providerNode.SelectNodes("portals/portal");
				}
			}
			return null;
		}

		#region Properties
		public string Name
		{
			get { return _name; }
		}

		public NameValueCollection Attributes
		{
			get { return _attributes; }
		}

		/// <summary>
		/// The pages this provider is limited to; empty when it runs for all pages of its portals.
		/// </summary>
		public List<int> TabIds
		{
			get { return _tabIds; }
		}

		/// <summary>
		/// The portals the provider is active in.
		/// </summary>
		public List<int> PortalIds
		{
			get { return _portalIds; }
		}

		public bool AllTabs
		{
			get { return _tabIds.Count == 0; }
		}

		/// <summary>
		/// Whether the provider is active for the portal it was made for.
		/// </summary>
		public bool IsActive
		{
			get { return _portalIds.Contains(_portalId); }
			set
			{
				if (value && !_portalIds.Contains(_portalId))
				{
					_portalIds.Add(_portalId);
				}
				else if (!value)
				{
					_portalIds.Remove(_portalId);
				}
			}
		}

		public abstract string FriendlyName { get; }

		/// <summary>
		/// Path of the settings control (IProviderSettings) under the application root, or null.
		/// </summary>
		public virtual string SettingsControlSrc
		{
			get { return null; }
		}
		#endregion

		#region Overridable methods
		/// <summary>
		/// Changes the query string path (key/value/key/value) of a page url into the provider's
		/// friendly path. Returns the path unchanged when it is not the provider's.
		/// </summary>
		public abstract string ChangeFriendlyUrl(TabInfo tab, string friendlyUrlPath, FriendlyUrlOptions options, string cultureCode, ref string endingPageName, out bool useDnnPagePath, ref List<string> messages);

		/// <summary>
		/// Changes the url segments that follow the page path back into a query string
		/// ("&amp;key=value"). Returns null or "" when the segments are not the provider's.
		/// </summary>
		public abstract string TransformFriendlyUrlToQueryString(string[] urlParms, int tabId, int portalId, FriendlyUrlOptions options, string cultureCode, PortalAliasInfo portalAlias, ref List<string> messages, out int status, out string location);

		/// <summary>
		/// Returns true, with the location, when an unfriendly request should be redirected to the
		/// provider's friendly url.
		/// </summary>
		public abstract bool CheckForRedirect(int tabId, int portalid, string httpAlias, Uri requestUri, NameValueCollection queryStringCol, FriendlyUrlOptions options, out string redirectLocation, ref List<string> messages);

		/// <summary>
		/// The settings written back to the provider's portal node; a null value removes the
		/// attribute.
		/// </summary>
		public virtual Dictionary<string, string> GetProviderPortalSettings()
		{
			return null;
		}

		/// <summary>
		/// False when the provider's urls may leave out the page path, so that every request of
		/// the portal has to be offered to it.
		/// </summary>
		public virtual bool AlwaysUsesDnnPagePath(int portalId)
		{
			return true;
		}

		/// <summary>
		/// True when the provider is asked to rewrite even when the url matched a page path with no
		/// parameters left over.
		/// </summary>
		public virtual bool AlwaysCallForRewrite(int portalId)
		{
			return false;
		}

		public virtual bool IsLicensed(Uri requestUri, out string messageHtml, out string debugMessage)
		{
			messageHtml = null;
			debugMessage = null;
			return true;
		}
		#endregion

		#region Helpers for the providers
		/// <summary>
		/// Makes a url segment from a name: accents are removed when the options say so, letters
		/// and digits stay, and every other character becomes the punctuation replacement (or the
		/// space encoding for a space when there is no replacement). The result is cut to the
		/// options' maximum path length.
		/// </summary>
		protected string CleanNameForUrl(string name, FriendlyUrlOptions options, out bool replacedUnwantedChars)
		{
			replacedUnwantedChars = false;
			if (string.IsNullOrEmpty(name))
			{
				return "";
			}
			if (options.ConvertDiacriticChars)
			{
				StringBuilder plain = new StringBuilder();
				foreach (char c in name.Normalize(NormalizationForm.FormD))
				{
					if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
					{
						plain.Append(c);
					}
				}
				name = plain.ToString().Normalize(NormalizationForm.FormC);
			}
			string replacement = options.PunctuationReplacement ?? "";
			StringBuilder result = new StringBuilder();
			foreach (char c in name.Trim())
			{
				if (char.IsLetterOrDigit(c) || c == '_')
				{
					result.Append(c);
				}
				else
				{
					replacedUnwantedChars = true;
					result.Append(replacement.Length == 0 && c == ' ' ? (options.SpaceEncoding ?? "") : replacement);
				}
			}
			string clean = result.ToString();
			if (options.MaxUrlPathLength > 0 && clean.Length > options.MaxUrlPathLength)
			{
				clean = clean.Substring(0, options.MaxUrlPathLength);
			}
			return clean;
		}

		protected string EnsureLeadingChar(string leading, string path)
		{
			if (path == null || path.StartsWith(leading))
			{
				return path;
			}
			return leading + path;
		}

		public string EnsureNotLeadingChar(string leading, string path)
		{
			while (path != null && leading.Length > 0 && path.StartsWith(leading))
			{
				path = path.Substring(leading.Length);
			}
			return path;
		}

		/// <summary>
		/// Turns the segments after skipUpToPosition into "&amp;key=value" pairs, for example
		/// {"tagid", "4"} into "&amp;tagid=4". A key with no value gets an empty value.
		/// </summary>
		protected string CreateQueryStringFromParameters(string[] urlParms, int skipUpToPosition)
		{
			StringBuilder result = new StringBuilder();
			List<string> parms = new List<string>();
			for (int i = skipUpToPosition + 1; i < urlParms.Length; i++)
			{
				if (!string.IsNullOrEmpty(urlParms[i]))
				{
					parms.Add(urlParms[i]);
				}
			}
			for (int i = 0; i < parms.Count; i += 2)
			{
				result.Append("&" + parms[i] + "=");
				if (i + 1 < parms.Count)
				{
					result.Append(parms[i + 1]);
				}
			}
			return result.ToString();
		}
		#endregion
	}
}
