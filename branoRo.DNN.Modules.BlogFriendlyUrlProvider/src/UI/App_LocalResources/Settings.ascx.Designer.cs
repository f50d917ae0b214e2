using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace branoRo.DNN.Modules.BlogFriendlyUrlProvider.UI.App_LocalResources {
    using System.Diagnostics;




    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // Klasa została automatycznie wygenerowana za pomocą klasy StronglyTypedResourceBuilder
    // klasa narzędziowa za pomocą narzędzia, takiego jak ResGen lub Visual Studio.
    // Aby dodać lub usunąć członka, edytuj plik ResX, a następnie ponownie uruchom narzędzie ResGen
    // z opcją /str lub ponownie utwórz projekt programu Visual Studio.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Settings_ascx {
        
        /// <summary>
        /// Created on first use by the ResourceManager getter and then reused, so every property
        /// below shares one manager.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null unless a caller sets Culture; lookups then fall back to the current thread's UI
        /// culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        /// Kept so the class can be instantiated even though all members are static and nothing
        /// here calls the constructor.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Settings_ascx() {
        }
        
        /// <summary>
        ///   Zwraca buforowane wystąpienie ResourceManager używane przez tę klasę.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Two threads can both see null and each build a manager; the later assignment
                // wins, which is harmless because both load the same resources.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the embedded resource name of the Settings.ascx
                    // resx file, or every lookup below returns null.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("branoRo.DNN.Modules.BlogFriendlyUrlProvider.UI.App_LocalResources.Settings.ascx", typeof(Settings_ascx).Assembly);
                    resourceMan = temp;
                }
                // Returns the shared instance; it is never reset once assigned.
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Przesłania bieżącą właściwość CurrentUICulture bieżącego wątku dla wszystkich
        ///   przypadków przeszukiwania zasobów za pomocą tej silnie typowanej klasy zasobów.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                // A null value here is valid and means the thread's current UI culture is used.
                return resourceCulture;
            }
            set {
                // Affects every later lookup through this class, for all callers, since the field
                // is static.
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Permalink style for blog posts.
        ///Date style (/2012/07/04/post-title) is the default blog style, but this can cause ambiguity if multiple entries share the same page name..
        /// </summary>
        internal static string BlogPostStyle_Help {
            get {
                // Returns null when the key is missing for both the chosen culture and the neutral
                // fallback.
                return ResourceManager.GetString("BlogPostStyle.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Permalink Style.
        /// </summary>
        internal static string BlogPostStyle_Text {
            get {
                // The key uses a dot while the property name uses an underscore; renaming the resx
                // entry breaks this lookup silently.
                return ResourceManager.GetString("BlogPostStyle.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Enter the path to your blog categories. This path will be added to all category, tag, month, and authors archive urls..
        /// </summary>
        internal static string CatPath_Help {
            get {
                // Help text for the category path prefix setting.
                return ResourceManager.GetString("CatPath.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Category Path.
        /// </summary>
        internal static string CatPath_Text {
            get {
                // Label text for the category path prefix setting.
                return ResourceManager.GetString("CatPath.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do If using date-name permalinks, enter the starting point for the blog posts. Defaults to &apos;blog&apos;..
        /// </summary>
        internal static string DatePath_Help {
            get {
                // Help text for the date path setting used with date-style post links.
                return ResourceManager.GetString("DatePath.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Date Path (optional).
        /// </summary>
        internal static string DatePath_Text {
            get {
                // Label text for the optional date path setting.
                return ResourceManager.GetString("DatePath.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Choose the options you would like this module to apply to DNN Blog module pages on this DNN tab..
        /// </summary>
        internal static string Header_Text {
            get {
                // Header shown above the per-tab settings.
                return ResourceManager.GetString("Header.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Use on pages that should never have the DNN page name in the URL.
        ///You must also select &apos;All Pages&apos; from above..
        /// </summary>
        internal static string NoDnnPagePathTab_Help {
            get {
                // Help text for the option that leaves the page path out of links.
                return ResourceManager.GetString("NoDnnPagePathTab.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do No &apos;/Pages&apos; path.
        /// </summary>
        internal static string NoDnnPagePathTab_Text {
            get {
                // Label text for the option that leaves the page path out of links.
                return ResourceManager.GetString("NoDnnPagePathTab.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Please submit this page as a new tab so that you are able to set these specific options..
        /// </summary>
        internal static string NoTabSelected_Text {
            get {
                // Shown when settings cannot be saved because no tab is selected yet.
                return ResourceManager.GetString("NoTabSelected.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Enter a path that will be appended to all post-type urls (date URL style)..
        /// </summary>
        internal static string PostPath_Help {
            get {
                // Help text for the prefix added to post links.
                return ResourceManager.GetString("PostPath.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Post Path (optional).
        /// </summary>
        internal static string PostPath_Text {
            get {
                // Label text for the optional post path prefix.
                return ResourceManager.GetString("PostPath.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Replace all (new line separated, 2 characters per line) Character1 Character2.
        /// </summary>
        internal static string ReplaceChars_Help {
            get {
                // Help text describing the line-by-line character replacement pairs.
                return ResourceManager.GetString("ReplaceChars.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Custom Character Replacement.
        /// </summary>
        internal static string ReplaceChars_Text {
            get {
                // Label text for custom character replacement.
                return ResourceManager.GetString("ReplaceChars.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Select if you would like to replaces double spaces between words with a single space..
        /// </summary>
        internal static string ReplaceDoubleSpaces_Help {
            get {
                // Help text for collapsing double spaces in titles.
                return ResourceManager.GetString("ReplaceDoubleSpaces.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Remove Double Spaces.
        /// </summary>
        internal static string ReplaceDoubleSpaces_Text {
            get {
                // Label text for the double-space option.
                return ResourceManager.GetString("ReplaceDoubleSpaces.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Return 404 response to client if Blog Entry item is not found in URL dictionary list.
        /// </summary>
        internal static string Return404ForMissingEntries_Help {
            get {
                // Help text for answering not-found when an entry is absent from the lookup.
                return ResourceManager.GetString("Return404ForMissingEntries.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Return Not Found for Missing Entries.
        /// </summary>
        internal static string Return404ForMissingEntries_Text {
            get {
                // Label text for the not-found option.
                return ResourceManager.GetString("Return404ForMissingEntries.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do To make the most out of pages specific blog entries, set this to the minimum ID of a blog entry to be loaded into the URL dictionary. (Set in database: PortalSettings table, StartingBlogItemId row). .
        /// </summary>
        internal static string StartingEntryId_Help {
            get {
                // Help text for the lowest entry id loaded into the lookup.
                return ResourceManager.GetString("StartingEntryId.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Starting Blog Entry ID.
        /// </summary>
        internal static string StartingEntryId_Text {
            get {
                // Label text for the starting entry id setting.
                return ResourceManager.GetString("StartingEntryId.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Enter the path to your blog tags. This path will be added to all category, tag, month, and authors archive urls..
        /// </summary>
        internal static string TagPath_Help {
            get {
                // Help text for the tag path prefix setting.
                return ResourceManager.GetString("TagPath.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Tag Path.
        /// </summary>
        internal static string TagPath_Text {
            get {
                // Label text for the tag path prefix setting.
                return ResourceManager.GetString("TagPath.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Select which field to use for Blog URLs..
        /// </summary>
        internal static string Title_Help {
            get {
                // Help text for choosing which blog field names the blog link.
                return ResourceManager.GetString("Title.Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Blog URL Source.
        /// </summary>
        internal static string Title_Text {
            get {
                // Label text for the blog link source setting.
                return ResourceManager.GetString("Title.Text", resourceCulture);
            }
        }
    }
}
