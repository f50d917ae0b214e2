/*
 * Holds the URL-building settings: a tab id, a starting product id, three UrlSource choices for
 * products, categories and advanced categories, a primary culture code, a flag and number for
 * hiding a list parameter, and whether the product id is put in the URL. The constructor turns the
 * three raw source strings into UrlSource values through EnumConversion.ConvertFromEnum, and each
 * one falls back to UrlSource.Name on its own. The remaining constructor arguments are stored as
 * given, and every property can be set again later. UseProductMetaTitles is worked out from the
 * product source each time it is read. EnumConversion also gives the member names of an enum type
 * as a list of strings.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using DotNetNuke.Common.Utilities;

namespace branoRo.DNN.Modules.CatalookUrlProvider.Entities
{
    /// <summary>
    /// No value is checked here, and each setter simply replaces its field, so a change made after
    /// construction is seen by every later read of the same instance.
    /// </summary>
    class CatalookUrlOptions
    {
        private int _startingProductId;
        private UrlSource _productUrlSource;
        private UrlSource _categoryUrlSource;
        private UrlSource _advCatUrlSource;
        private string _primaryCultureCode;

        private int _tabId;

        private bool _hideListParm;
        /// <summary>
        /// Kept as given, with no range check, even when hideListParm is false.
        /// </summary>
        private int _listParmToHide;

        private bool _productIdInUrl;

        /// <summary>
        /// Each raw source string is parsed into UrlSource. A null or unparseable value becomes
        /// UrlSource.Name.
        /// </summary>
        internal CatalookUrlOptions(int tabId, int startingProductId,
            string rawProductUrlSource, string rawCategoryUrlSource, string rawAdvCatUrlSource,
            string primaryCultureCode,
            bool hideListParm, int listParmToHide, bool productIdInUrl)
        {
            this._tabId = tabId;
            this._startingProductId = startingProductId;

            // A bad string only resets its own source. For example, a product source of
            // "metatitle" in the wrong case gives Name, while valid category and advanced category
            // strings keep their parsed values.
            this._productUrlSource = (UrlSource)EnumConversion.ConvertFromEnum(typeof(UrlSource),
                rawProductUrlSource, UrlSource.Name);
            this._categoryUrlSource = (UrlSource)EnumConversion.ConvertFromEnum(typeof(UrlSource),
                rawCategoryUrlSource, UrlSource.Name);
            this._advCatUrlSource = (UrlSource)EnumConversion.ConvertFromEnum(typeof(UrlSource),
                rawAdvCatUrlSource, UrlSource.Name);

            this._hideListParm = hideListParm;
            this._listParmToHide = listParmToHide;
            this._primaryCultureCode = primaryCultureCode;
            this._productIdInUrl = productIdInUrl;
        }



        internal int StartingProductId
        {
            get { return this._startingProductId; }
            set { this._startingProductId = value; }
        }

        /// <summary>
        /// Setting this property skips the string parsing, so the value set is stored exactly as
        /// passed.
        /// </summary>
        internal UrlSource ProductUrlSource
        {
            get { return this._productUrlSource; }
            set { this._productUrlSource = value; }
        }

        internal UrlSource CategoryUrlSource
        {
            get { return this._categoryUrlSource; }
            set { this._categoryUrlSource = value; }
        }

        internal UrlSource AdvCatUrlSource
        {
            get { return this._advCatUrlSource; }
            set { this._advCatUrlSource = value; }
        }


        /// <summary>
        /// Because this is read from the field each time, setting ProductUrlSource to MetaTitle
        /// later makes it true at once. Any other source, including the Name fallback, gives false.
        /// </summary>
        internal bool UseProductMetaTitles
        {
            get
            {
                if (this._productUrlSource == UrlSource.MetaTitle)
                {
                    return true;
                }

                return false;
            }
        }

        internal string PrimaryCultureCode
        {
            get { return this._primaryCultureCode; }
            set { this._primaryCultureCode = value; }
        }


        internal int TabId
        {
            get { return this._tabId; }
            set { this._tabId = value; }
        }

        internal bool HideListParm
        {
            get { return this._hideListParm; }
            set { this._hideListParm = value; }
        }

        internal int ListParmToHide
        {
            get { return this._listParmToHide; }
            set { this._listParmToHide = value; }
        }

        internal bool ProductIdInUrl
        {
            get { return this._productIdInUrl; }
            set { this._productIdInUrl = value; }
        }
    }

    static class EnumConversion
    {
        /// <summary>
        /// Null returns the default without parsing. Enum.Parse is case-sensitive and throws on an
        /// empty or unknown name; that exception is swallowed and the default is kept. A numeric
        /// string such as "7" parses even if no member has that value, and GetItemColumns then
        /// treats it as UrlFragment1.
        /// </summary>
        internal static Enum ConvertFromEnum(Type enumType, string rawValue, Enum defaultValue)
        {
            if (rawValue != null)
            {
                // Starting from the default means a failed parse leaves retValue unchanged, which
                // is why the catch block can be empty.
                Enum retValue = defaultValue;
                try
                {
                    retValue = (Enum)Enum.Parse(enumType, rawValue);
                }
                catch (Exception)
                { }

                return retValue;
            }

            // A null value skips the parse attempt. An empty string tries the parse, fails, and
            // also ends at defaultValue.
            return defaultValue;
        }

        /// <summary>
        /// Values come back in the order of their underlying numbers, not declaration order.
        /// </summary>
        internal static System.Collections.Generic.List<string> ReturnEnumAsList(Type enumType)
        {
            System.Collections.Generic.List<string> listValues = new System.Collections.Generic.List<string>();
            // Members that share an underlying value each give an entry, but ToString names them
            // by value, so such a list can hold the same name twice.
            foreach (Enum v in Enum.GetValues(enumType))
            {
                listValues.Add(v.ToString());
            }

            return listValues;
        }
    }
}
