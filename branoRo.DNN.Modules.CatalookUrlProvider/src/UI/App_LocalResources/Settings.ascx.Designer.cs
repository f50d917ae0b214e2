#pragma warning disable 1591

namespace branoRo.DNN.Modules.CatalookUrlProvider.UI.App_LocalResources {
    
    
    /// <summary>
    ///    Strongly-typed and parameterized string resources.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Settings_ascx {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Settings_ascx() {
        }
        
        /// <summary>
        ///    Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("branoRo.DNN.Modules.CatalookUrlProvider.UI.App_LocalResources.Settings.ascx", typeof(Settings_ascx).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///    Overrides the current thread's CurrentUICulture property for all
        ///    resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to The name does not have to be the Advanced Category&apos;s description (but it may be).  Please click on the Modules, Sort Categories link to find the names used by your data..
        /// </summary>
        internal static string AdvCatUrlSource_Help {
            get {
                return ResourceManager.GetString("AdvCatUrlSource.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Advanced Category URL Based On.
        /// </summary>
        internal static string AdvCatUrlSource_Text {
            get {
                return ResourceManager.GetString("AdvCatUrlSource.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to The name does not have to be the Category&apos;s description (but it may be).  Please click on the Modules, Sort Categories link to find the names used by your data..
        /// </summary>
        internal static string CategoryUrlSource_Help {
            get {
                return ResourceManager.GetString("CategoryUrlSource.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Category URL Based On.
        /// </summary>
        internal static string CategoryUrlSource_Text {
            get {
                return ResourceManager.GetString("CategoryUrlSource.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Catalook URL Provider Options.
        /// </summary>
        internal static string Header_Text {
            get {
                return ResourceManager.GetString("Header.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to If Catalook is not supposed to show products that are part of a category use this option, so they don&apos;t appear twice in the Dnn site map..
        /// </summary>
        internal static string HideCategoryForProducts_Help {
            get {
                return ResourceManager.GetString("HideCategoryForProducts.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Hide Category URLs for Products.
        /// </summary>
        internal static string HideCategoryForProducts_Text {
            get {
                return ResourceManager.GetString("HideCategoryForProducts.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Some shopping carts keep appending product list parameters, which result in the creation of duplicate pages and duplicate content penalties in some search engines. Click the checkbox on the right if appending one unique product list parameter is permitted on your site (as it is for SearchSpring&apos;s Nav module).  Enter into the text box on the right the unique parameter number so the module can properly create or parse its new URLs..
        /// </summary>
        internal static string HideListParm_Help {
            get {
                return ResourceManager.GetString("HideListParm.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Hide Unique Product List Parameter.
        /// </summary>
        internal static string HideListParm_Text {
            get {
                return ResourceManager.GetString("HideListParm.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Some shopping carts allow more than one product list parameter to be added, such as pagination.  Add their numbers here so they won&apos;t be added into new URLs..
        /// </summary>
        internal static string ListParmToHide_Help {
            get {
                return ResourceManager.GetString("ListParmToHide.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Unique List Parameter to Remove.
        /// </summary>
        internal static string ListParmToHide_Text {
            get {
                return ResourceManager.GetString("ListParmToHide.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Besides the Store Pages above, Catalook creates URLs for Products and Categories.  Pick here a tab (usually a hidden tab) where this provider will store those URL path entries..
        /// </summary>
        internal static string NoDnnPagePathTab_Help {
            get {
                return ResourceManager.GetString("NoDnnPagePathTab.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Non-Dnn Page Paths Tab.
        /// </summary>
        internal static string NoDnnPagePathTab_Text {
            get {
                return ResourceManager.GetString("NoDnnPagePathTab.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to &lt;no tab selected&gt;.
        /// </summary>
        internal static string NoTabSelected_Text {
            get {
                return ResourceManager.GetString("NoTabSelected.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to The name does not have to be the Product&apos;s description (but it may be).  Please click on the Modules, Sort Categories link to find the names used by your data..
        /// </summary>
        internal static string ProductUrlSource_Help {
            get {
                return ResourceManager.GetString("ProductUrlSource.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Product URL Based On.
        /// </summary>
        internal static string ProductUrlSource_Text {
            get {
                return ResourceManager.GetString("ProductUrlSource.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Settings.
        /// </summary>
        internal static string Settings_Text {
            get {
                return ResourceManager.GetString("Settings.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to If your Catalook tab on the taskbar is for a specific category or product, add its number to URLs so they will return that category or product along with its own URL..
        /// </summary>
        internal static string StartingProductId_Help {
            get {
                return ResourceManager.GetString("StartingProductId.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Starting Product Id When Tab is for Specific Category or Product.
        /// </summary>
        internal static string StartingProductId_Text {
            get {
                return ResourceManager.GetString("StartingProductId.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to URL PATH: Is the name appended to all Catalook Urls, such as www.yoursite.com/(this text), so generic Catalook deeplinks will be sure to be recognized by the module..
        /// </summary>
        internal static string UrlPath_Help {
            get {
                return ResourceManager.GetString("UrlPath.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Catalook URL Path.
        /// </summary>
        internal static string UrlPath_Text {
            get {
                return ResourceManager.GetString("UrlPath.Text", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
