/*
 * Holds the aliases chosen for each portal and converts them to and from the semicolon-separated
 * usePortalAlias text. ChosenPortalAliasCol parses that text when it is constructed and answers
 * lookups by portal, alias and culture. Whenever items are added or cleared, it tells its
 * FriendlyUrlSettings, which stores the text again through ToString. Alias names are kept in lower
 * case, and lookups compare them without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using branoRo.DNN.Modules.UrlMaster;

namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    /// <summary>
    /// An alias chosen for a portal (the usePortalAlias setting), with the culture, browser type
    /// and skin it serves.
    /// </summary>
    [Serializable()]
    public class ChosenPortalAlias
    {
        public ChosenPortalAlias(int portalId, string httpAlias, string cultureCode, UrlAction.BrowserTypes browserType, string skinSrc)
        {
            PortalId = portalId;
            // Lower-cased so that lookups and the written text use one form; a null alias throws
            // NullReferenceException here.
            HttpAlias = httpAlias.ToLower();
            // Null culture and skin become empty strings, so comparisons with "" work.
            CultureCode = cultureCode ?? "";
            BrowserType = browserType;
            SkinSrc = skinSrc ?? "";
        }

        public int PortalId { get; private set; }
        public string HttpAlias { get; private set; }
        public string CultureCode { get; private set; }
        public UrlAction.BrowserTypes BrowserType { get; private set; }
        public string SkinSrc { get; private set; }
    }

    /// <summary>
    /// The chosen aliases of every portal, written into the usePortalAlias attribute as
    /// "portalId,alias,culture,browserType,skin" entries separated by ';'.
    /// </summary>
    [Serializable()]
    public class ChosenPortalAliasCol : Collection<ChosenPortalAlias>
    {
        /// <summary>
        /// The settings object that gets the change notice from InsertItem and ClearItems.
        /// </summary>
        private readonly FriendlyUrlSettings _settings;

        public ChosenPortalAliasCol(FriendlyUrlSettings settings, string usePortalAlias)
        {
            // Empty entries, such as the one after a trailing ';', are skipped. An entry whose
            // first field is not a number, or that has fewer than two fields, is dropped.
            // "0,alias,en-US" gives portal 0 with culture en-US, the browser type parsed from ""
            // and an empty skin.
            foreach (string entry in usePortalAlias.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = entry.Split(',');
                int portalId;
                if (fields.Length >= 2 && int.TryParse(fields[0], out portalId))
                {
                    // Items.Add goes to the wrapped list and not through InsertItem, so loading
                    // reports no change; _settings is not yet assigned at this point anyway.
                    Items.Add(new ChosenPortalAlias(portalId, fields[1], fields.Length > 2 ? fields[2] : "", UrlAction.FromString(fields.Length > 3 ? fields[3] : ""), fields.Length > 4 ? fields[4] : ""));
                }
            }
            _settings = settings;
        }

        protected override void InsertItem(int index, ChosenPortalAlias item)
        {
            base.InsertItem(index, item);
            // Each Add or Insert rebuilds usePortalAlias from the whole collection through the
            // settings object.
            _settings.ChosenPortalAliasesChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            // Clearing also rewrites usePortalAlias, here as an empty string.
            _settings.ChosenPortalAliasesChanged();
        }

        /// <summary>
        /// The portal's chosen aliases, in lower case.
        /// </summary>
        public List<string> GetAliasesForPortalId(int portalId)
        {
            List<string> aliases = new List<string>();
            foreach (ChosenPortalAlias alias in this)
            {
                if (alias.PortalId == portalId)
                {
                    aliases.Add(alias.HttpAlias);
                }
            }
            return aliases;
        }

        public ChosenPortalAlias FindByAlias(int portalId, string httpAlias)
        {
            foreach (ChosenPortalAlias alias in this)
            {
                if (alias.PortalId == portalId && string.Equals(alias.HttpAlias, httpAlias, StringComparison.OrdinalIgnoreCase))
                {
                    return alias;
                }
            }
            return null;
        }

        /// <summary>
        /// The alias chosen for the culture in the portal, else the one chosen for no culture, else
        /// null.
        /// </summary>
        public ChosenPortalAlias GetByPortalIdAndSettings(int portalId, string cultureCode, FriendlyUrlSettings settings)
        {
            // Holds the first alias of the portal with no culture, which is returned only if no
            // alias matches the culture exactly.
            ChosenPortalAlias noCulture = null;
            foreach (ChosenPortalAlias alias in this)
            {
                if (alias.PortalId != portalId)
                {
                    continue;
                }
                if (string.Equals(alias.CultureCode, cultureCode ?? "", StringComparison.OrdinalIgnoreCase))
                {
                    return alias;
                }
                // For culture "fr-FR" with entries "en-US" and "", the "" entry is returned. For a
                // null or "" culture, the exact test above already matches the first "" entry.
                if (alias.CultureCode == "" && noCulture == null)
                {
                    noCulture = alias;
                }
            }
            return noCulture;
        }

        /// <summary>
        /// Whether the alias is chosen for the portal (-1: for any portal).
        /// </summary>
        public bool ContainsAlias(int portalId, string httpAlias)
        {
            foreach (ChosenPortalAlias alias in this)
            {
                // Any negative portal id matches aliases of every portal.
                if ((portalId < 0 || alias.PortalId == portalId) && string.Equals(alias.HttpAlias, httpAlias, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public string GetCultureByPortalIdAndAlias(int portalId, string httpAlias)
        {
            ChosenPortalAlias alias = FindByAlias(portalId, httpAlias);
            return alias == null ? null : alias.CultureCode;
        }

        public void GetAliasSettingsByPortalIdAndAlias(int portalId, string httpAlias, out string cultureCode, out UrlAction.BrowserTypes browserType, out string skinSrc)
        {
            ChosenPortalAlias alias = FindByAlias(portalId, httpAlias);
            cultureCode = alias == null ? "" : alias.CultureCode;
            // An unknown alias gives an empty culture and skin and the Normal browser type.
            browserType = alias == null ? UrlAction.BrowserTypes.Normal : alias.BrowserType;
            skinSrc = alias == null ? "" : alias.SkinSrc;
        }

        public override string ToString()
        {
            StringBuilder value = new StringBuilder();
            foreach (ChosenPortalAlias alias in this)
            {
                // Writes the format the constructor reads, with each entry ending in ';' and the
                // browser type written by its enum name, as in "0,alias,en-US,Normal,;".
                value.Append(alias.PortalId + "," + alias.HttpAlias + "," + alias.CultureCode + "," + alias.BrowserType + "," + alias.SkinSrc + ";");
            }
            return value.ToString();
        }
    }
}
