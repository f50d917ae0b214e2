/*
 * Reads and edits the site's web.config so DotNetNuke uses either its standard friendly URL
 * provider or this module's provider and UrlRewrite HTTP module. ReadInConfig reads two flags
 * through the configuration API, while IsUrlMasterInstalled scans the raw XML. The public
 * SaveSettings and SaveChanges overloads all funnel into one private SaveChanges. That method
 * loads web.config through a single read-write FileStream, edits the module, provider and
 * module-provider nodes, then truncates the stream and saves the document back into it. Each
 * setting is written by SaveAttribute, and every attribute edit goes through SetAttribute or
 * RemoveAttribute; two settings go to host or portal settings instead of the file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Xml;
using DotNetNuke.Common;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Services.Log.EventLog;
using branoRo.DNN.Modules.UrlMaster.Entities;

namespace branoRo.DNN.Modules.UrlMaster
{
	/// <summary>
	/// Instances hold only the two flags set by ReadInConfig. Each write method opens web.config
	/// afresh, so no file state is kept between calls.
	/// </summary>
	public class ConfigurationController
	{
		#region Private Consts

		//  Friendly URL Provider key name
		public const string UrlMasterFriendlyUrl = "branoRo.UrlMaster";

		//  Friendly URL Provider full type name
		private const string UrlMasterFriendlyUrlType = "branoRo.DNN.Modules.UrlMaster.DNNFriendlyUrlProvider, branoRo.UrlMaster.FriendlyUrlProvider";

		//  DNN standard Friendly URL Provider key name
		private const string DNNFriendlyUrl = "DNNFriendlyUrl";

		//  DNN standerd friendly url provider full type name
		private const string DNNFriendlyUrlType = "DotNetNuke.Services.Url.FriendlyUrl.DNNFriendlyUrlProvider, DotNetNuke.HttpModules";

		//  The DNN stadard friendl url provider parameters
		private const string DNNFriendlyUrlIncludePageName = "true";
		/// <summary>
		/// Written as the standard provider's regexMatch attribute: it matches any single character
		/// that is not a letter, digit, space, underscore or hyphen.
		/// </summary>
		private const string DNNFriendlyUrlRegexMatch = "[^a-zA-Z0-9 _-]";

		//  Url Master Url Rewriter full type name
		private const string UrlMasterRewriterType = "branoRo.DNN.Modules.UrlMaster.UrlRewriteModule, branoRo.UrlMaster.FriendlyUrlProvider";

		//  DNN standard Url Rewriter full type name
		private const string DNNUrlRewriterType = "";

		#endregion 
		
		#region Property Declares

		/// <summary>
		/// Set by ReadInConfig, and through the out parameter of the private GetFriendlyUrlProvider
		/// overload, when a configured friendlyUrl provider's type equals this module's provider
		/// type.
		/// </summary>
		private bool _isFriendlyUrlProvider;
		/// <summary>
		/// True only when a system.web httpModules entry is named UrlRewrite and also has exactly
		/// this module's rewriter type.
		/// </summary>
		private bool _isUrlRewriter;

		#endregion
		
		#region Functionality

		//  Reads from web.config whether Url Master is implmeneted as
		//  a Friendly URL Provider and/or UrlRewriter
		public void ReadInConfig() 
		{
				// The application's web.config, the file read and written by the other methods.
				System.Configuration.Configuration config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("~");

				// The "dotnetnuke" group only gates the check; the provider list itself comes from
				// ProviderConfiguration. If the group is missing, _isFriendlyUrlProvider keeps
				// whatever value it had before.
				ConfigurationSectionGroup dnnSection = config.SectionGroups["dotnetnuke"];
				if (dnnSection is not null)
				{
					ProviderConfiguration providerConfiguration = ProviderConfiguration.GetProviderConfiguration("friendlyUrl");
					ConfigurationSection configSection = dnnSection.Sections["friendlyUrl"];

					_isFriendlyUrlProvider = false;
					Provider provider;
					foreach (object o in providerConfiguration.Providers.Values)
					{
						provider = (Provider)o;
						// This is an exact, case-sensitive match, whereas IsUrlMasterInstalled
						// compares types ignoring case.
						if (provider.Type == UrlMasterFriendlyUrlType)
						{
							_isFriendlyUrlProvider = true;
							break;
						}
					}
				}
				ConfigurationSectionGroup systemSection = config.SectionGroups["system.web"];

					ConfigurationSection systemSectionHttpModules;
					System.Web.Configuration.HttpModulesSection systemSectionHttpModulesHttpModules;
					if (systemSection is not null && systemSection.Sections["httpModules"] is not null)
					{
						systemSectionHttpModules = systemSection.Sections["httpModules"];
						// Only the classic system.web pipeline is inspected here;
						// system.webServer/modules is not consulted by this method.
						systemSectionHttpModulesHttpModules = (System.Web.Configuration.HttpModulesSection)systemSectionHttpModules;

						// _isUrlRewriter is only reset when a system.web group with an httpModules
						// section exists; otherwise it keeps its earlier value.
						_isUrlRewriter = false;
						foreach (System.Web.Configuration.HttpModuleAction httpModuleAction in systemSectionHttpModulesHttpModules.Modules)
						{
							if (httpModuleAction.Name == "UrlRewrite" && httpModuleAction.Type == UrlMasterRewriterType)
							{
								_isUrlRewriter = true;
								break;
							}
						}
					}

		}

		//  Determines whether Url Master is installed by reading web.config as text
		//  This is used by the setup routines
		public static bool IsUrlMasterInstalled()
		{
				// Checks three places in order and stops at the first hit: a provider type under
				// dotnetnuke/friendlyUrl/providers, then a UrlRewrite entry in
				// system.web/httpModules, then one in system.webServer/modules. The file is read
				// as plain XML, so it does not depend on the configuration API having loaded the
				// sections.
				bool urlMasterInstalled = false;
				// The path is ApplicationMapPath with \web.config appended, the same file every
				// write method in this class edits.
				string filePath = Globals.ApplicationMapPath + "\\web.config";
				XmlDocument doc = new XmlDocument();
				FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);

				//  read config
				doc.Load(fs);

				//  look for installed in DNN settings
				XmlNode providersNode = doc.SelectSingleNode("//configuration/dotnetnuke/friendlyUrl/providers");
				if (providersNode is not null)
				{
					string friendlyUrlProviderType;
					foreach (XmlNode nodeProvider in providersNode.ChildNodes)
					{
						if (nodeProvider.Attributes is not null)
						{
							XmlAttribute attrType = nodeProvider.Attributes["type"];
							if (attrType is not null)
							{
								friendlyUrlProviderType = attrType.Value;
								// The comparison ignores case, so a type attribute that differs
								// from the constant only in letter case still counts as installed.
								if (string.Compare(friendlyUrlProviderType, UrlMasterFriendlyUrlType, true) == 0)
								{
									urlMasterInstalled = true;
									break;
								}
							}
						}
					}
				}

				//  look for module add, for backward compatability
				if (!urlMasterInstalled)
				{
					XmlNode modulesNode = doc.SelectSingleNode("//configuration/system.web/httpModules");
					if (modulesNode is not null)
					{
						// Only the first add child whose name is UrlRewrite is examined; its type
						// must match the rewriter type, ignoring case.
						XmlNode addModule = modulesNode.SelectSingleNode("add[@name='UrlRewrite']");
						if (addModule is not null && addModule.Attributes is not null)
						{
							XmlAttribute attrType = addModule.Attributes["type"];
							if (attrType is not null)
							{
								string moduleType = attrType.Value;
								if (string.Compare(moduleType, UrlMasterRewriterType, true) == 0)
								{
									urlMasterInstalled = true;
								}
							}
						}
					}
				}

				//  look for module add, for IIS7 compatability
				if (!urlMasterInstalled)
				{
					XmlNode modulesNode = doc.SelectSingleNode("//configuration/system.webServer/modules");
					if (modulesNode is not null)
					{
						XmlNode addModule = modulesNode.SelectSingleNode("add[@name='UrlRewrite']");
						if (addModule is not null && addModule.Attributes is not null)
						{
							XmlAttribute attrType = addModule.Attributes["type"];
							if (attrType is not null)
							{
								string moduleType = attrType.Value;
								if (string.Compare(moduleType, UrlMasterRewriterType, true) == 0)
								{
									urlMasterInstalled = true;
								}
							}
						}
					}
				}

				//  finished
				fs.Close();
				fs.Dispose();
				doc = null;
				return urlMasterInstalled;

		}

		//
		//  Save to config file
		//

		public void SaveSettings(FriendlyUrlSettings settings)
		{
			// settingsOnly is true here, so the UrlRewrite module entries and the defaultProvider
			// attribute are left untouched. Only provider attributes and the IIS7
			// runAllManagedModulesForAllRequests flag are rewritten.
			SaveChanges(settings, UrlMasterRewriterType, UrlMasterFriendlyUrlType, false, true);

		}

		public void SaveSettings(FriendlyUrlSettings settings, ModuleFriendlyUrlProviderCol moduleProviders)
		{
			// Same as the overload above, and additionally writes each module provider's
			// per-portal node under dotnetnuke/moduleFriendlyUrl.
			SaveChanges(settings, moduleProviders, UrlMasterRewriterType, UrlMasterFriendlyUrlType, false, true);

		}

		public void SaveChanges(FriendlyUrlSettings settings, string httpModuleType, string friendlyUrlType, bool removeAll)
		{
			// With settingsOnly false, the given module and provider types are applied: module
			// entries are written and defaultProvider is switched. With removeAll, the module's
			// provider node and the moduleFriendlyUrl sections are also removed.
			SaveChanges(settings, httpModuleType, friendlyUrlType, removeAll, false);

		}

		//  Save all changes
		private void SaveChanges(FriendlyUrlSettings settings, string httpModuleType, string friendlyUrlType, bool removeAll, bool settingsOnly)
		{
			SaveChanges(settings, null, httpModuleType, friendlyUrlType, removeAll, settingsOnly);
		}
		/// <summary>
		/// Work happens in a fixed order: the wildcard need is computed and the change is logged
		/// before the file is opened; then the file is loaded, edited and written back through the
		/// same stream. When settings is null, logging is skipped, wildcard stays false and the
		/// provider node gets no setting attributes.
		/// </summary>
		private void SaveChanges(FriendlyUrlSettings settings, ModuleFriendlyUrlProviderCol moduleProviders, string httpModuleType, string friendlyUrlType, bool removeAll, bool settingsOnly)
		{
			// Decides below whether IIS7 runAllManagedModulesForAllRequests is set to true or
			// false.
			bool wildcard = false;
			//  Confirm change to the event log
			if ((settings is not null))
			{
				// Any page extension usage other than AlwaysUse on the settings being saved needs
				// managed handling of all requests; otherwise every stored settings set is
				// checked.
				if (settings.PageExtensionUsageValue != PageExtensionUsageTypes.AlwaysUse)
				{
					wildcard = true;
				}
				else
				{
					wildcard = DetermineIfWildcardRequired();
				}

				// The Action text gives removeAll precedence over settingsOnly. For example,
				// removeAll true with settingsOnly true is logged as "Remove all".
				if (settings.LogCacheMessages)
				{
					EventLogController log = new EventLogController();
					LogInfo entry = new LogInfo();
					entry.LogTypeKey = "HOST_ALERT";
					entry.AddProperty("Url Master Caching Message", "Url Master configuration settings change.");
					entry.AddProperty("HttpModuleType", httpModuleType);
					entry.AddProperty("FriendlyUrlType", friendlyUrlType);
					if (removeAll)
					{
						entry.AddProperty("Action", "Remove all Url Master configuration settings");
					}
					else if (settingsOnly)
					{
						entry.AddProperty("Action", "Save settings only, do not apply module");
					}
					else
					{
						entry.AddProperty("Action", "Apply new settings and activate module.");
					}
					entry.AddProperty("Thread Id", Thread.CurrentThread.ManagedThreadId.ToString());
					log.AddLog(entry);
				}

				if (settings.PageListSize != 20)
				{
					switch (settings.PageListSizeSource)
					{
					}
				}

			}

			//  Write changes to config file

			string filePath = Globals.ApplicationMapPath + "\\web.config";
			XmlDocument configFile = new XmlDocument();
			FileStream fs = null;

			try
			{
				// Opened for read and write with ReadWrite sharing. The same stream is used both
				// to load and to save, so the file is not reopened between reading and writing.
				fs = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);

				//  read in config file to XML document
				configFile.Load(fs);

				//  update module http handler configuration if required
				if (!settingsOnly)
				{
					// Only an existing httpModules node is edited; none is created. An existing
					// UrlRewrite entry is reused, otherwise a new add element is appended.
					XmlNode modulesNode = configFile.SelectSingleNode("//configuration/system.web/httpModules");
					if ((modulesNode is not null))
					{
						XmlNode addModule = modulesNode.SelectSingleNode("add[@name='UrlRewrite']");
						if ((addModule is null))
						{
							addModule = configFile.CreateElement("add");
							modulesNode.AppendChild(addModule);
						}
						WriteSettingsToHttpModule(httpModuleType, settings, addModule, configFile, false);
					}
				}

				// Handled even when settingsOnly is true, because
				// runAllManagedModulesForAllRequests depends on the wildcard value of the settings
				// being saved.
				XmlNode modulesIIS7Node = configFile.SelectSingleNode("//configuration/system.webServer/modules");
				if ((modulesIIS7Node is not null))
				{
					//  set "runAllManagedModulesForAllRequests" to false in IIS7 to prevent 404 errors for static reources
					//  only applies if "runAllManagedModulesForAllRequests" not already set to True
					bool _removeAttribute = true;
					// Trace: if the attribute is absent, parses to false, or does not parse, it
					// will be rewritten. If it parses to true (e.g. "True"), it is left alone.
					XmlAttribute attr = modulesIIS7Node.Attributes["runAllManagedModulesForAllRequests"];
					if ((attr is not null))
					{
						bool runAllManagedModules = false;
						if (bool.TryParse(attr.Value, out runAllManagedModules))
						{
							if (runAllManagedModules)
							{
								//  runAllManagedModulesForAllRequests was previously set to True, so don't reset it
								_removeAttribute = false;
							}
						}
					}
					if (_removeAttribute)
					{
						//  Turn RunAllManagedModulesForAllRequests off for performance saving 
						//  Unless there is a wildcard extension in use because we need managed code to handle the url rewriting.  
						//  But only add that when the Url Master module is in use as another rewriter might be in use, like the IIS7 one in WebMatrix Starter Kit
						if (removeAll || !wildcard || !httpModuleType.Contains("branoRo"))
						{
							SetAttribute("runAllManagedModulesForAllRequests", "false", modulesIIS7Node, configFile);
						}
						else
						{
							// The constant passed here holds "true"; it is reused as a literal.
							SetAttribute("runAllManagedModulesForAllRequests", DNNFriendlyUrlIncludePageName, modulesIIS7Node, configFile);
						}
					}

					if (!settingsOnly)
					{
						XmlNode addModuleIIS7 = modulesIIS7Node.SelectSingleNode("add[@name='UrlRewrite']");
						if ((addModuleIIS7 is null))
						{
							addModuleIIS7 = configFile.CreateElement("add");
							modulesIIS7Node.AppendChild(addModuleIIS7);
						}
						// Unlike the system.web entry, the IIS7 entry also gets
						// preCondition="managedHandler".
						WriteSettingsToHttpModule(httpModuleType, settings, addModuleIIS7, configFile, true);
					}
				}

				//  update default DNN friendlyUrl settings if required
				if (!settingsOnly)
				{
					// defaultProvider names this module's provider key only when friendlyUrlType
					// equals its type exactly; any other type selects DNNFriendlyUrl.
					XmlNode friendlyUrlsNode = configFile.SelectSingleNode("//configuration/dotnetnuke/friendlyUrl");
					if ((friendlyUrlsNode is not null))
					{
						if (friendlyUrlType == UrlMasterFriendlyUrlType)
						{
							SetAttribute("defaultProvider", UrlMasterFriendlyUrl, friendlyUrlsNode, configFile);
						}
						else
						{
							SetAttribute("defaultProvider", DNNFriendlyUrl, friendlyUrlsNode, configFile);
						}
					}
					if ((settings is not null))
					{
						// Runs even when the friendlyUrl node is missing, so the settings object
						// records the chosen provider type regardless of what was written.
						settings.SetFriendlyUrlProviderType(friendlyUrlType);
					}
				}

				//  update friendlyUrl providers configuration as required
				XmlNode providersNode = configFile.SelectSingleNode("//configuration/dotnetnuke/friendlyUrl/providers");
				if ((providersNode is not null))
				{
					//  get standard provider node, and add if does not exist
					XmlNode dnnFriendlyUrlProvider = providersNode.SelectSingleNode("add[@name='DNNFriendlyUrl']");
					XmlNode urlMasterFriendlyUrlProvider = providersNode.SelectSingleNode("add[@name='branoRo.UrlMaster']");
					if ((dnnFriendlyUrlProvider is null))
					{
						dnnFriendlyUrlProvider = configFile.CreateElement("add");
						providersNode.AppendChild(dnnFriendlyUrlProvider);
						WriteStandardProvider(DNNFriendlyUrlType, dnnFriendlyUrlProvider, configFile);
					}
					else
					{
						//  confirm the DNN FriendlyURL type is standardized
						string type = dnnFriendlyUrlProvider.Attributes["type"].Value;
						if (type.ToLower() != DNNFriendlyUrlType.ToLower())
						{
							providersNode.RemoveChild(dnnFriendlyUrlProvider);
							dnnFriendlyUrlProvider = configFile.CreateElement("add");
							providersNode.AppendChild(dnnFriendlyUrlProvider);
							WriteStandardProvider(DNNFriendlyUrlType, dnnFriendlyUrlProvider, configFile);
						}
					}

					//  create url master friendlyUrl provider node if does not exist
					if ((urlMasterFriendlyUrlProvider is null) & !removeAll)
					{
						urlMasterFriendlyUrlProvider = configFile.CreateElement("add");
						providersNode.AppendChild(urlMasterFriendlyUrlProvider);
						if ((dnnFriendlyUrlProvider is not null))
						{
							// InsertBefore moves the node that was just appended, so the module's
							// provider ends up directly before the standard DNNFriendlyUrl entry.
							providersNode.InsertBefore(urlMasterFriendlyUrlProvider, dnnFriendlyUrlProvider);
						}
					}

					//  update url master provider node (none to remove or update when removing all and
					//  it is already gone)
					if ((removeAll) && (urlMasterFriendlyUrlProvider is not null))
					{
						// Under removeAll the module's provider node is dropped; otherwise it is
						// (re)written from settings below.
						providersNode.RemoveChild(urlMasterFriendlyUrlProvider);
					}
					else if (!removeAll)
					{
						WriteUrlMasterProviderSettings(settings, urlMasterFriendlyUrlProvider, configFile);
					}
				}

				if ((moduleProviders is not null))
				{
					//  Update module providers
					int tabModuleId = -1;
					// "Base" means host level, id -1. Any other owner is parsed; a failed parse
					// leaves 0, e.g. owner "abc" gives 0. The result is passed on as the portal id
					// of the module provider nodes.
					if (settings.SettingsOwner != "Base")
					{
						int.TryParse(settings.SettingsOwner, out tabModuleId);
					}
					// The section declaration and the providers node are looked up or created once
					// here, then shared by every provider written.
					XmlNode moduleProvderSection = GetModuleProviderSection(configFile);
					if ((moduleProvderSection is not null))
					{
						WriteModuleProviderSettings(moduleProviders, tabModuleId, moduleProvderSection, configFile);
					}

				}

				if (removeAll)
				{
					// Runs after the module providers are written, so with removeAll any provider
					// nodes just written are removed along with their section.
					RemoveModuleFriendlyUrlProviderSections(configFile);
				}


				//  write new config to file
				fs.Seek(0L, SeekOrigin.Begin);
				fs.SetLength(0L);
				configFile.Save(fs);

			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				// The stream is closed in finally, so the file handle is released whether loading,
				// editing or saving threw.
				if (fs is not null)
				{
					fs.Close();
					fs.Dispose();
				}
				configFile = null;
			}
		}

		//  save changes to an individual moduleProvider
		internal void SaveChanges(ModuleFriendlyUrlProvider moduleProvider, int portalId)
		{
			// The same load, edit, truncate and save cycle as the main SaveChanges, touching only
			// the one provider's node under the given portal id.
			string filePath = Globals.ApplicationMapPath + "\\web.config";
			XmlDocument configFile = new XmlDocument();
			FileStream fs = null;

			try
			{
				fs = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);

				//  read in config file to XML document
				configFile.Load(fs);

				//  Update module providers
				if ((moduleProvider is not null))
				{
					XmlNode moduleProviderSection = GetModuleProviderSection(configFile);
					if ((moduleProviderSection is not null))
					{
						WriteModuleProviderSettings(moduleProvider, portalId, moduleProviderSection, configFile);
					}
				}

				//  write new config to file
				fs.Seek(0L, SeekOrigin.Begin);
				// Truncated for the same reason as in the main SaveChanges: shorter output must
				// not leave old bytes behind.
				fs.SetLength(0L);
				configFile.Save(fs);

			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (fs is not null)
				{
					fs.Close();
					fs.Dispose();
				}
				configFile = null;
			}
		}

		//  Write the Url Rewriter settings in config file
		private void WriteSettingsToHttpModule(string httpModuleType, FriendlyUrlSettings settings, XmlNode urlRewrite, XmlDocument configFile, bool iis7)
		{
			// Sets name and type on the given add element. The IIS7 element also gets
			// preCondition="managedHandler", so IIS runs the module only for requests served by
			// managed handlers.
			SetAttribute("name", "UrlRewrite", urlRewrite, configFile);
			SetAttribute("type", httpModuleType, urlRewrite, configFile);
			if (iis7)
			{
				SetAttribute("preCondition", "managedHandler", urlRewrite, configFile);
			}

		}

		//  Write out standard settings for DNN's Friendly URL provider
		private void WriteStandardProvider(string DNNFriendlyUrlType, XmlNode dnnFriendlyUrlProvider, XmlDocument configFile)
		{

			// Inside this method the parameter DNNFriendlyUrlType hides the class constant of the
			// same name, so the value the caller passes is what gets written.
			SetAttribute("name", DNNFriendlyUrl, dnnFriendlyUrlProvider, configFile);
			SetAttribute("type", DNNFriendlyUrlType, dnnFriendlyUrlProvider, configFile);
			SetAttribute("includePageName", DNNFriendlyUrlIncludePageName, dnnFriendlyUrlProvider, configFile);
			SetAttribute("regexMatch", DNNFriendlyUrlRegexMatch, dnnFriendlyUrlProvider, configFile);

		}

		//  Write out settings for Url Master's friendly URL provider
		private void WriteUrlMasterProviderSettings(FriendlyUrlSettings settings, XmlNode urlMasterProvider, XmlDocument configFile)
		{

			// With null settings the node is left as it is; a newly created node therefore stays
			// without attributes.
			if ((settings is not null))
			{
				//  Required attributes
				SetAttribute("name", UrlMasterFriendlyUrl, urlMasterProvider, configFile);
				SetAttribute("type", UrlMasterFriendlyUrlType, urlMasterProvider, configFile);

				int tabModuleId;
				// "Base" settings write each changed value straight onto the provider node, with
				// -1 as the portal id, so pageListSize and similar values go to host settings. Any
				// other owner must parse as a portal id, otherwise nothing is written.
				if (settings.SettingsOwner == "Base")
				{
					//  Save base settings
					foreach (string att in settings.ChangedValues)
					{
						SaveAttribute(att, settings, urlMasterProvider, configFile, -1);
					}
				}
				else
				{
					//  Save portal settings
					if (settings.SettingsOwner != "Base")
					{
						tabModuleId = -1;
						if (int.TryParse(settings.SettingsOwner, out tabModuleId))
						{
							//  get the portals node
							XmlNode portalsNode = urlMasterProvider.SelectSingleNode("portals");
							if ((portalsNode is null))
							{
								portalsNode = configFile.CreateElement("portals");
								urlMasterProvider.AppendChild(portalsNode);
							}
							//  get the portal node
							XmlNode portalNode = portalsNode.SelectSingleNode("portal[@portalId=" + tabModuleId.ToString() + "]");
							if ((portalNode is null))
							{
								portalNode = configFile.CreateElement("portal");
								portalsNode.AppendChild(portalNode);
								SetAttribute("portalId", tabModuleId.ToString(), portalNode, configFile);
							}

							//  write portal settings
							if (settings.PortalValues is not null)
							{
								// Stored portal values are written first, then changed values.
								// Each changed name is also added to PortalValues so later saves
								// rewrite it; a name already in both lists is written twice with
								// the same value.
								foreach (string att in settings.PortalValues)
								{
									SaveAttribute(att, settings, portalNode, configFile, tabModuleId);
								}
							}
							if (settings.ChangedValues is not null)
							{
								foreach (string att in settings.ChangedValues)
								{
									settings.PortalValues.Add(att);
									SaveAttribute(att, settings, portalNode, configFile, tabModuleId);
								}
							}
						}
					}
				}
			}

		}

		//  Save setting into config file
		//  This needs to be done this ways, because the list may contain setting not on
		//  the config file that may one day be.  If this is not done, newly add-ed settings
		//  and sub nodes will not work.
		private void SaveAttribute(string name, FriendlyUrlSettings settings, XmlNode node, XmlDocument configFile, int portalId)
		{

			// Maps each attribute name to its settings property. Any name without a case throws
			// InvalidDataException, so ChangedValues and PortalValues may hold only names listed
			// here. Many optional values are removed when empty or at their default, so the
			// setting falls back to its default when read.
			switch (name)
			{
				case "includePageName":
					// Booleans here are lower-cased, so true is written as "true"; some later
					// cases use plain ToString and write "True".
					SetAttribute(name, settings.IncludePageName.ToString().ToLower(), node, configFile);
					break;
				case "regexMatch":
					SetAttribute(name, settings.RegexMatch, node, configFile);
					break;
				case "urlFormat":
					SetAttribute(name, settings.UrlFormat, node, configFile);
					break;
				case "redirectUnfriendly":
					SetAttribute(name, settings.RedirectUnfriendly.ToString().ToLower(), node, configFile);
					break;
				case "doNotRewriteRegex":
					SetAttribute(name, settings.DoNotRewriteRegex, node, configFile);
					break;
				case "useSiteUrlsRegex":
					SetAttribute(name, settings.UseSiteUrlsRegex, node, configFile);
					break;
				case "doNotRedirectRegex":
					SetAttribute(name, settings.DoNotRedirectRegex, node, configFile);
					break;
				case "doNotRedirectSecureRegex":
					SetAttribute(name, settings.DoNotRedirectSecureRegex, node, configFile);
					break;
				case "doNotIncludeInPath":
				case "doNotIncludeInPathRegex":
					// Both the old and the new name write doNotIncludeInPathRegex and drop the old
					// doNotIncludeInPath attribute.
					SetAttribute("doNotIncludeInPathRegex", settings.DoNotIncludeInPathRegex, node, configFile);
					RemoveAttribute("doNotIncludeInPath", node);
					break;
				case "pageExtensionUsage":
					SetAttribute(name, settings.PageExtensionUsageValue.ToString(), node, configFile);
					break;
				case "pageExtension":
					// A page extension is kept only for AlwaysUse or PageOnly usage; any other usage
					// drops the attribute.
					if ((settings.PageExtensionUsageValue == PageExtensionUsageTypes.AlwaysUse) || settings.PageExtensionUsageValue == PageExtensionUsageTypes.PageOnly)
					{
						SetAttribute(name, settings.PageExtension, node, configFile);
					}
					else
					{
						RemoveAttribute("pageExtension", node);
					}

					break;
				case "redirectDefaultPage":
					if ((settings.RedirectDefaultPage))
					{
						//  if true, can write to config file
						SetAttribute(name, settings.RedirectDefaultPage.ToString(), node, configFile);
					}
					else
					{
						//  if false, need to remove so it defaults to page based setting
						RemoveAttribute("redirectDefaultPage", node);
					}
					break;
				case "parameterHandling":
					SetAttribute(name, settings.ParameterHandlingValue.ToString(), node, configFile);
					break;
				case "forwardExternalUrls":
					// NoForward is represented by the attribute being absent.
					if (settings.ForwardExternalUrlsValue != DNNPageForwardTypes.NoForward)
					{
						SetAttribute(name, settings.ForwardExternalUrlsValue.ToString(), node, configFile);
					}
					else
					{
						RemoveAttribute("forwardExternalUrls", node);
					}
					break;
				case "ignoreFileTypesRegex":
				case "ignoreRegex":
					// Both names write ignoreRegex and drop the old ignoreFileTypesRegex
					// attribute.
					SetAttribute("ignoreRegex", settings.IgnoreRegex, node, configFile);
					RemoveAttribute("ignoreFileTypesRegex", node);
					break;
				case "checkForDupUrls":
					SetAttribute(name, settings.CheckForDupUrls.ToString().ToLower(), node, configFile);
					break;
				case "forceLowerCase":
					SetAttribute(name, settings.ForceLowerCase.ToString().ToLower(), node, configFile);
					break;
				case "spaceEncodingValue":
					SetAttribute(name, settings.SpaceEncodingValue, node, configFile);
					break;
				case "noFriendlyUrlRegex":
					if ((settings.NoFriendlyUrlRegex is not null) && settings.NoFriendlyUrlRegex != "")
					{
						SetAttribute(name, settings.NoFriendlyUrlRegex, node, configFile);
					}
					else
					{
						RemoveAttribute("noFriendlyUrlRegex", node);
					}
					break;
				case "forceLowerCaseRegex":
					if ((settings.ForceLowerCaseRegex is not null) && settings.ForceLowerCaseRegex != "")
					{
						SetAttribute(name, settings.ForceLowerCaseRegex, node, configFile);
					}
					else
					{
						RemoveAttribute("forceLowerCaseRegex", node);
					}
					break;
				case "redirectWrongCase":
					SetAttribute(name, settings.RedirectWrongCase.ToString().ToLower(), node, configFile);
					break;
				case "rebaseClientPath":
					SetAttribute(name, settings.RebaseClientPath.ToString().ToLower(), node, configFile);
					break;
				case "replaceSpaceWith":
					if (settings.ReplaceSpaceWith != "")
					{
						SetAttribute(name, settings.ReplaceSpaceWith, node, configFile);
					}
					else
					{
						RemoveAttribute("replaceSpaceWith", node);
					}
					break;
				case "replaceCharWithChar":
					if (settings.ReplaceCharWithChar != "")
					{
						SetAttribute(name, settings.ReplaceCharWithChar, node, configFile);
					}
					else
					{
						RemoveAttribute("replaceCharWithChar", node);
					}
					break;
				case "autoAsciiConvert":
					SetAttribute(name, settings.AutoAsciiConvert.ToString().ToLower(), node, configFile);
					break;
				case "triggerDictionaryRebuildRegex":
					SetAttribute(name, settings.TriggerDictionaryRebuildRegex, node, configFile);
					break;
				case "useBaseFriendlyUrls":
					SetAttribute(name, settings.UseBaseFriendlyUrls, node, configFile);
					break;
				case "deletedTabHandling":
					SetAttribute(name, settings.DeletedTabHandlingValue.ToString(), node, configFile);
					break;
				case "doNotRedirect":
					SetAttribute(name, settings.DoNotRedirect, node, configFile);
					break;
				case "postProcessFriendlyUrls":
					SetAttribute(name, settings.PostProcessFriendlyUrls, node, configFile);
					break;
				case "redirectToSubDomain":
					if (settings.RedirectToSubDomain != "")
					{
						SetAttribute(name, settings.RedirectToSubDomain, node, configFile);
					}
					else
					{
						RemoveAttribute("redirectToSubDomain", node);
					}
					break;
				case "sslClientRedirect":
					SetAttribute(name, settings.SslClientRedirect.ToString(), node, configFile);
					break;
				case "logCacheMessages":
					SetAttribute(name, settings.LogCacheMessages.ToString(), node, configFile);
					break;
				case "cachePersistRestart":
					SetAttribute(name, settings.CachePersistRestart.ToString(), node, configFile);
					break;
				case "cacheTime":
					// Stored as total minutes, e.g. a one and a half hour cache time is written as
					// "90".
					SetAttribute(name, settings.CacheTime.TotalMinutes.ToString(), node, configFile);
					break;
				case "allowDebugCode":
					if ((settings.AllowDebugCode))
					{
						SetAttribute("allowDebugCode", DNNFriendlyUrlIncludePageName, node, configFile);
					}
					else
					{
						RemoveAttribute("allowDebugCode", node);
					}
					break;
				case "portalId":
					// Written only when SettingsOwner parses as a number, so a "Base" owner gets
					// no portalId attribute.
					if ((int.TryParse(settings.SettingsOwner, out portalId)))
					{
						SetAttribute("portalId", portalId.ToString(), node, configFile);
					}
					break;
				case "tabId404":
					if (settings.TabId404 > 0)
					{
						SetAttribute(name, settings.TabId404.ToString(), node, configFile);
					}
					else
					{
						RemoveAttribute(name, node);
					}
					break;
				case "url404":
					if ((settings.Url404 is not null) && settings.Url404.Length > 0)
					{
						SetAttribute(name, settings.Url404, node, configFile);
					}
					else
					{
						RemoveAttribute(name, node);
					}
					break;
				case "log404s":
					if ((settings.Log404s))
					{
						SetAttribute(name, DNNFriendlyUrlIncludePageName, node, configFile);
					}
					else
					{
						RemoveAttribute(name, node);
					}
					break;
				case "max404LogSize":
					// 1000 is treated as the default and represented by the attribute being
					// absent; any other size, e.g. 500, is written.
					if (settings.Max404LogSize != 1000)
					{
						SetAttribute(name, settings.Max404LogSize.ToString(), node, configFile);
					}
					else
					{
						RemoveAttribute(name, node);
					}
					break;
				case "regex404":
					if (settings.Regex404.Length > 0)
					{
						SetAttribute(name, settings.Regex404, node, configFile);
					}
					else
					{
						RemoveAttribute(name, node);
					}
					break;
				case "tabId500":
					if (settings.TabId500 > 0)
					{
						SetAttribute(name, settings.TabId500.ToString(), node, configFile);
					}
					else
					{
						RemoveAttribute(name, node);
					}
					break;
				case "url500":
					if ((settings.Url500 is not null) && settings.Url500.Length > 0)
					{
						SetAttribute(name, settings.Url500, node, configFile);
					}
					else
					{
						RemoveAttribute(name, node);
					}
					break;
				case "usePortalAlias":
					// redirectToSubDomain is always removed first. The chosen aliases are written
					// using the collection's ToString form.
					RemoveAttribute("redirectToSubDomain", node);
					if (settings.ChosenPortalAliases is null || settings.ChosenPortalAliases.Count == 0)
					{
						RemoveAttribute(name, node);
					}
					else
					{
						string portalAliases = settings.ChosenPortalAliases.ToString();
						SetAttribute(name, portalAliases, node, configFile);
					}
					break;
				case "internalAliases":
					if (settings.InternalAliasList is null || settings.InternalAliasList.Count == 0)
					{
						RemoveAttribute(name, node);
					}
					else
					{
						SetAttribute(name, settings.InternalAliases, node, configFile);
					}
					break;
				case "useCacheDependency":
					// Inverted storage: true removes the attribute and false writes "false", so an
					// absent attribute means the feature is on. useThreadLocking below follows the
					// same rule.
					if ((settings.UseCacheDependency))
					{
						RemoveAttribute("useCacheDependency", node);
					}
					else
					{
						SetAttribute("useCacheDependency", "false", node, configFile);
					}
					break;
				case "useThreadLocking":
					if ((settings.UseThreadLocking))
					{
						RemoveAttribute("useThreadLocking", node);
					}
					else
					{
						SetAttribute("useThreadLocking", "false", node, configFile);
					}
					break;
				case "forcePortalDefaultLanguage":
					if ((settings.ForcePortalDefaultLanguage))
					{
						//  if true, can write to config file
						SetAttribute("forcePortalDefaultLanguage", DNNFriendlyUrlIncludePageName, node, configFile);
					}
					else
					{
						RemoveAttribute("forcePortalDefaultLanguage", node);
					}
					break;
				case "friendlyAdminHostUrls":
					if ((settings.FriendlyAdminHostUrls))
					{
						//  if true, can write to config file
						SetAttribute("friendlyAdminHostUrls", DNNFriendlyUrlIncludePageName, node, configFile);
					}
					else
					{
						RemoveAttribute("friendlyAdminHostUrls", node);
					}
					break;
				case "pageListSize":
					// These two settings are not written to the XML node; they go to host settings
					// when portalId is below 0, otherwise to the portal's site settings.
					StoreInHostOrPortalLevel("ifty_um_PageListSize", settings.PageListSize, 20, portalId);
					break;
				case "portalAdminsFullPermissions":
					StoreInHostOrPortalLevel("ifty_um_PortalAdminsFullPermissionsKey", settings.PortalAdminsFullPermissions, true, portalId);
					break;
				default:
					throw new InvalidDataException("Attempt to save attribute '" + name + "' when no such attribute exists. Node: " + node.Name);
			}
		}

		/// <summary>
		/// portalId -1 (as passed for "Base" settings) selects host level; 0 or more selects that
		/// portal. At host level both the in-memory Globals.HostSettings table and the stored host
		/// setting are updated.
		/// </summary>
		private void StoreInHostOrPortalLevel(string key, object value, object defaultValue, int portalId)
		{
			FriendlyUrlSettings.PropertySourceType propertyLevel = FriendlyUrlSettings.PropertySourceType.Host;
			if ((portalId >= 0))
			{
				propertyLevel = FriendlyUrlSettings.PropertySourceType.Portal;
			}

			switch (propertyLevel)
			{
				case FriendlyUrlSettings.PropertySourceType.Host:
					if (value != defaultValue)
					{
						if (Globals.HostSettings.ContainsKey(key))
						{
							Globals.HostSettings[key] = value;
						}
						else
						{
							Globals.HostSettings.Add(key, value);
						}
						HostSettingsController hsc = new HostSettingsController();
						hsc.UpdateHostSetting(key, value.ToString());
					}
					break;
				case FriendlyUrlSettings.PropertySourceType.Portal:
					// At portal level the value is always written, with no default comparison.
					PortalSettings.UpdateSiteSetting(portalId, key, value.ToString());
					break;
			}
		}

		private ConfigurationSection GetFriendlyUrlProvider(System.Configuration.Configuration config)
		{
			// Same lookup as the static overload, but the flag lands in the _isFriendlyUrlProvider
			// field.
			ConfigurationSection dnnSection = GetFriendlyUrlProvider(config, out _isFriendlyUrlProvider);
			return dnnSection;
		}

		internal static ConfigurationSection GetFriendlyUrlProvider(System.Configuration.Configuration config, out bool urlMasterIsFriendlyUrlProvider)
		{
			// Returns the friendlyUrl section of the dotnetnuke group, or null when the group is
			// absent; in that case the out flag is false.
			ConfigurationSection s = null;
			ConfigurationSectionGroup dnnSection = config.SectionGroups["dotnetnuke"];
			urlMasterIsFriendlyUrlProvider = false;
			if (dnnSection is not null)
			{
				ProviderConfiguration providerConfiguration = ProviderConfiguration.GetProviderConfiguration("friendlyUrl");
				s = dnnSection.Sections["friendlyUrl"];

				Provider provider;
				foreach (object o in providerConfiguration.Providers.Values)
				{
					provider = (Provider)o;
					if (provider.Type == UrlMasterFriendlyUrlType)
					{
						urlMasterIsFriendlyUrlProvider = true;
						break;
					}
				}
			}
			return s;
		}


		//  Add attribute and value to node
		private void SetAttribute(string name, string value, XmlNode node, XmlDocument configFile)
		{
			// An existing attribute keeps its place and only its value changes; a missing one is
			// created and appended after the node's other attributes.
			XmlAttribute att = node.Attributes[name];
			if ((att is null))
			{
				//  add in attribute
				att = configFile.CreateAttribute(name);
				node.Attributes.Append(att);
			}
			att.Value = value;
		}

		//  Remove attribute from node
		private void RemoveAttribute(string name, XmlNode node)
		{

			//  Delete the attribute if it exists
			XmlAttribute att = node.Attributes[name];
			// Removing a missing attribute does nothing, so callers can clear attributes without
			// checking first.
			if ((att is not null))
			{
				node.Attributes.Remove(att);
			}

		}

		//  Determine if wildcard setting needs to be true in IIS7
		private bool DetermineIfWildcardRequired()
		{
			// Loads every stored friendlyUrl settings set and returns true as soon as one uses a
			// page extension mode other than AlwaysUse. It returns false when none do or when no
			// settings are found.
			bool wildcard = false;
			FriendlyUrlSettingsCol providerSettings;
			FriendlyUrlProviderConfiguration.GetFriendlyUrlProviderSettings("friendlyUrl", true, out providerSettings);
			if (providerSettings is not null)
			{
				List<FriendlyUrlSettings> settingsList = providerSettings.FriendlyUrlSettingsList();
				foreach (FriendlyUrlSettings settings in settingsList)
				{
					if (settings.PageExtensionUsageValue != PageExtensionUsageTypes.AlwaysUse)
					{
						wildcard = true;
						break;
					}
				}
			}

			return wildcard;
		}

		#region Module URL Provider Configuration
		//  Retrieve a list of all the module friendly url providers
		internal static ModuleFriendlyUrlProviderCol GetModuleProviders(int portalId)
		{
			// Each configured type is resolved with Type.GetType; names that do not resolve are
			// skipped. Resolved types are constructed with (name, attributes, portalId), so a
			// provider class needs a matching constructor and must derive from
			// ModuleFriendlyUrlProvider.
			DotNetNuke.Framework.Providers.ProviderConfiguration _providerConfig = DotNetNuke.Framework.Providers.ProviderConfiguration.GetProviderConfiguration("moduleFriendlyUrl");
			ModuleFriendlyUrlProviderCol _moduleProviders = new ModuleFriendlyUrlProviderCol();

			if ((_providerConfig != null) && _providerConfig.Providers != null)
			{
				foreach (string key in _providerConfig.Providers.Keys)
				{
					DotNetNuke.Framework.Providers.Provider provider = (DotNetNuke.Framework.Providers.Provider)_providerConfig.Providers[key];
					Type type = Type.GetType(provider.Type);
					if ((type is not null))
					{
						ModuleFriendlyUrlProvider _moduleProvider = (ModuleFriendlyUrlProvider)Activator.CreateInstance(type, provider.Name, provider.Attributes, portalId);
						if ((_moduleProvider is not null))
						{
							_moduleProviders.Add(_moduleProvider);
						}
					}
				}
			}

			return _moduleProviders;

		}

		//  for each moduleProvider (previously read in from config) write settings back to config
		private void WriteModuleProviderSettings(ModuleFriendlyUrlProviderCol providers, int portalId, XmlNode moduleProvderSection, XmlDocument configFile)
		{

			// Every provider in the collection is written under the same portal id.
			foreach (ModuleFriendlyUrlProvider provider in providers)
			{
				WriteModuleProviderSettings(provider, portalId, moduleProvderSection, configFile);
			}

		}

		//  write individual module provider settings
		private void WriteModuleProviderSettings(ModuleFriendlyUrlProvider provider, int portalId, XmlNode moduleProviderSection, XmlDocument configFile)
		{

			//  get the provider node, and add if does not exist
			string searchNode = "add[@name='" + provider.Name + "']";
			XmlNode providerNode = moduleProviderSection.SelectSingleNode(searchNode);
			XmlAttribute nameAttribute;
			XmlAttribute typeAttribute;
			if ((providerNode is null))
			{
				// A new provider node gets the provider's name and type ("Type, Assembly"), as
				// the providers are read back from it.
				providerNode = configFile.CreateElement("add");
				nameAttribute = configFile.CreateAttribute("name");
				typeAttribute = configFile.CreateAttribute("type");
				nameAttribute.Value = provider.Name;
				// The type is written as "Full.Type.Name, AssemblyName", the form Type.GetType in
				// GetModuleProviders reads back.
				typeAttribute.Value = provider.GetType().FullName + ", " + provider.GetType().Assembly.GetName().Name;
				providerNode.Attributes.Append(nameAttribute);
				providerNode.Attributes.Append(typeAttribute);
				moduleProviderSection.AppendChild(providerNode);
			}

			//  get the portals node, and create if does not exist
			XmlNode portalsNode = providerNode.SelectSingleNode("portals");
			if ((portalsNode is null))
			{
				portalsNode = configFile.CreateElement("portals");
				providerNode.AppendChild(portalsNode);
			}

			//  get the portal node and create if does not exist
			XmlNode portalNode = portalsNode.SelectSingleNode("portal[@portalId='" + portalId.ToString() + "']");
			if ((portalNode is null))
			{
				portalNode = configFile.CreateElement("portal");
				SetAttribute("portalId", portalId.ToString(), portalNode, configFile);
				portalsNode.AppendChild(portalNode);
			}

			//  assign changes to the portal node
			if ((portalNode is not null))
			{
				//  Update portal node settings 
				if (!(provider.PortalIds.Contains(portalId)))
				{
					SetAttribute("isActive", "false", portalNode, configFile);
				}
				else
				{
					SetAttribute("isActive", DNNFriendlyUrlIncludePageName, portalNode, configFile);
				}

				List<string> tabIdStrings = new List<string>();
				foreach (int tabId in provider.TabIds)
				{
					tabIdStrings.Add(tabId.ToString());
				}
				// Tab ids are joined with commas, e.g. 12 and 40 give "12,40"; with no tab ids an
				// empty attribute is written.
				SetAttribute("tabIds", string.Join(",", tabIdStrings.ToArray()), portalNode, configFile);


				//  Update additional module provider settings for the portal
				Dictionary<string, string> settings = provider.GetProviderPortalSettings();
				string settingValue;
				if ((settings is not null) && settings.Count > 0)
				{
					foreach (string settingName in settings.Keys)
					{
						settingValue = settings[settingName];
						// A null setting value removes the attribute, while an empty string is
						// written as an empty attribute.
						if ((settingValue is null))
						{
							RemoveAttribute(settingName, portalNode);
						}
						else
						{
							SetAttribute(settingName, settingValue, portalNode, configFile);
						}
					}
				}
			}

		}

		//  ensure Url Master configuration nodes are removed
		private void RemoveModuleFriendlyUrlProviderSections(XmlDocument configFile)
		{
			//  remove module friendly url modules
			XmlNode moduleFriendlyUrlNode = configFile.SelectSingleNode("//configuration/dotnetnuke/moduleFriendlyUrl");
			// Removes both the moduleFriendlyUrl element under dotnetnuke and its section
			// declaration in configSections. Either one may be missing; each is removed only if
			// found.
			XmlNode dotnetnukeNode = configFile.SelectSingleNode("//configuration/dotnetnuke");
			if ((moduleFriendlyUrlNode is not null))
			{
				moduleFriendlyUrlNode.ParentNode.RemoveChild(moduleFriendlyUrlNode);
			}

			//  remove the configSections node
			XmlNode moduleFriendlyUrlSection = configFile.SelectSingleNode("//configuration/configSections/sectionGroup/section[@name='moduleFriendlyUrl']");
			XmlNode sectionGroup = configFile.SelectSingleNode("//configuration/configSections/sectionGroup");
			if ((moduleFriendlyUrlSection is not null))
			{
				moduleFriendlyUrlSection.ParentNode.RemoveChild(moduleFriendlyUrlSection);
			}

		}

		//  get the moduleProvider section reference
		//  this saves time as we only look the section up once, and not for each module proivder separatly
		private XmlNode GetModuleProviderSection(XmlDocument configFile)
		{
			//  Create configSections setting if does not exist
			XmlNode moduleFriendlyUrlSection = configFile.SelectSingleNode("//configuration/configSections/sectionGroup/section[@name='moduleFriendlyUrl']");
			// The lookup matches the section declaration in any sectionGroup, but a new
			// declaration is added only to the group named dotnetnuke. Without that group, the
			// created element is not attached to the document.
			if ((moduleFriendlyUrlSection is null))
			{
				moduleFriendlyUrlSection = configFile.CreateElement("section");
				SetAttribute("name", "moduleFriendlyUrl", moduleFriendlyUrlSection, configFile);
				SetAttribute("type", "DotNetNuke.Framework.Providers.ProviderConfigurationHandler, DotNetNuke", moduleFriendlyUrlSection, configFile);
				SetAttribute("requirePermission", "false", moduleFriendlyUrlSection, configFile);
				XmlNode sectionGrpNode = configFile.SelectSingleNode("//configuration/configSections/sectionGroup[@name='dotnetnuke']");
				if ((sectionGrpNode is not null))
				{
					sectionGrpNode.AppendChild(moduleFriendlyUrlSection);
				}
			}

			// When missing, moduleFriendlyUrl is created with defaultProvider="none" and an empty
			// providers child. This happens only if a dotnetnuke element exists; otherwise the
			// providers element returned is not attached to the document.
			XmlNode moduleFriendlyUrlProviders = configFile.SelectSingleNode("//configuration/dotnetnuke/moduleFriendlyUrl/providers");
			if ((moduleFriendlyUrlProviders is null))
			{
				XmlElement moduleFriendlyNode = configFile.CreateElement("moduleFriendlyUrl");
				moduleFriendlyUrlProviders = configFile.CreateElement("providers");
				XmlNode dotnetnukeNode = configFile.SelectSingleNode("//configuration/dotnetnuke");
				if ((dotnetnukeNode is not null))
				{
					SetAttribute("defaultProvider", "none", moduleFriendlyNode, configFile);
					moduleFriendlyNode.AppendChild(moduleFriendlyUrlProviders);
					dotnetnukeNode.AppendChild(moduleFriendlyNode);
				}
			}
			return moduleFriendlyUrlProviders;
		}
		#endregion
		#endregion

	}

}
