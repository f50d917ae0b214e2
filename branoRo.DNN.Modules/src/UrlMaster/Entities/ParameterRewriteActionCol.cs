/*
 * Groups parameter rewrite actions into lists keyed by tab id, and fills them from
 * parameterRewrite elements in an XML file. LoadFromXmlFile resolves each element's tabIds and
 * tabNames attributes to tab ids through XmlHelpers and builds one action per tab id. Each action
 * goes through Add, which creates a thread-safe list the first time a tab id appears and appends
 * to it afterwards. A missing file and per-element results are reported through the caller's
 * messages list rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using DotNetNuke.Entities.Tabs;

namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    /// <summary>
    /// Provides custom parameter rewrite actions as dictionary items - tabid is the lookup key
    /// </summary>
    [Serializable]
    public class ParameterRewriteActionCol : Dictionary<int, ThreadSafeList<ParameterRewriteAction>>
    {
        /// <summary>
        /// Adds a custom parameter rewriteaction
        /// </summary>
        /// <param name="action">New parameter rewrite action added to the collection</param>
        public void Add(ParameterRewriteAction action)
        {
            // Site-root actions carry TabId -3, so they all share one list under that key.
            var tabId = action.TabId;
            ThreadSafeList<ParameterRewriteAction> paramActionsForTab = null;
            // Add does not check for duplicates, so adding an equal action twice stores it twice.
            if (ContainsKey(tabId))
            {
                paramActionsForTab = this[tabId];
            }
            else
            {
                paramActionsForTab = new ThreadSafeList<ParameterRewriteAction>();
                Add(tabId, paramActionsForTab);
            }

            paramActionsForTab.Add(action);
        }

        /// <summary>
        /// Loads the rewrite actions from a file
        /// </summary>
        /// <param name="fileName">File name to load from</param>
        /// <param name="portalId">Portal Id for rewrite actions collection to load into</param>
        /// <param name="portalSpecific">Load actions for all portals or only this one</param>
        /// <param name="messages">Messages added to here can be displayed by the caller</param>
        public void LoadFromXmlFile(string fileName, int portalId, bool portalSpecific, ref List<string> messages)
        {
            // Because messages is passed by ref, a list created here is also the one the caller
            // receives.
            if(messages == null)
                messages = new List<string>();

            // A missing file leaves the collection unchanged and only adds a message.
            if (File.Exists(fileName))
            {
                var reader = new XmlTextReader(fileName);
                // With no resolver, the reader does not fetch external resources that the XML
                // refers to, such as DTDs.
                reader.XmlResolver = null;

                ParameterRewriteAction paramAction = null;
                var tabController = new TabController();

                while (reader.Read())
                {
                    // check Element
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == "parameterRewrite")
                            {
                                var portalIdAttrib = reader.GetAttribute("portalId");
                                // The default is -1 when the attribute is absent; a value that is
                                // present but not an integer becomes 0, because TryParse sets its
                                // output to 0 on failure.
                                var portalIdFileAttrib = -1;
                                var actionsAdded = 0;

                                if (portalIdAttrib != null)
                                {
                                    int.TryParse(portalIdAttrib, out portalIdFileAttrib);
                                }

                                // An element is loaded when its portal matches, when it has no
                                // portal attribute, or when loading for all portals (-1); when
                                // portalSpecific is true, every element passes. Example: with
                                // portalId 2, attribute "5" and portalSpecific false, the element
                                // is skipped.
                                if (portalIdFileAttrib == portalId || portalIdFileAttrib == -1 || portalId == -1 ||
                                    portalSpecific)
                                {

                                    var tabIdsString = reader.GetAttribute("tabIds");
                                    var tabNamesString = reader.GetAttribute("tabNames");
                                    var actionName = reader.GetAttribute("name");
                                    var forSiteRoot = reader.GetAttribute("fromSiteRoot");
                                    var forSiteRootBool = false;
                                    // If fromSiteRoot is absent or not "true" or "false", the flag
                                    // stays false.
                                    bool.TryParse(forSiteRoot, out forSiteRootBool);

                                    var tabIds = XmlHelpers.TabIdsFromAttributes(tabIdsString, tabNamesString, portalId,
                                        ref messages);

                                    foreach (var tabId in tabIds)
                                    {
                                        // Every action built from one element shares lookFor,
                                        // rewriteTo and name; only TabId differs.
                                        paramAction = new ParameterRewriteAction
                                        {
                                            LookFor = reader.GetAttribute("lookFor"),
                                            RewriteTo = reader.GetAttribute("rewriteTo"),
                                            Name = actionName,
                                            TabId = tabId
                                        };

                                        // An element with fromSiteRoot="true" that lists three
                                        // tabs therefore adds three identical actions to the -3
                                        // list.
                                        if (forSiteRootBool)
                                        {
                                            paramAction.ForSiteRoot = true;
                                            paramAction.TabId = -3; //doesn't matter if from site root or name resolution and sitewide
                                        }
                                        else
                                        {
                                            if (tabId == -3)
                                            {
                                                // if paramActionTabId = -3, ForSiteRoot must be true, else it will match with any and all urls
                                                paramAction.ForSiteRoot = true;
                                            }
                                            else
                                            {
                                                paramAction.ForSiteRoot = false;
                                            }
                                        }

                                        // PortalId is the portal being loaded, not the file's
                                        // attribute, so loading with -1 stamps -1 on every action.
                                        paramAction.PortalId = portalId;
                                        Add(paramAction);
                                        actionsAdded++;
                                    } //tabIds

                                    // The count is zero when no tab ids resolved for the element.
                                    messages.Add(actionName + " rewrite actions added:" + actionsAdded);

                                } //portal
                            } //name
                            break;
                        case XmlNodeType.EndElement:
                            break;
                    } //reader	
                }

                reader.Close();
            }
            else
            {
                messages.Add("Filename does not exist:" + fileName);
            }
        }

    }
}
