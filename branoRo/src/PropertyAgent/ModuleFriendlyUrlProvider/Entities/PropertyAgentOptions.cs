/*
 * Holds four plain option fields, three strings and one flag, with no logic, defaults or
 * validation of its own.
 */
namespace branoRo.PropertyAgent.ModuleFriendlyUrlProvider.Entities
{
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Common;
    using System.Web;
    using DotNetNuke.Entities.Modules;

    internal class PropertyAgentOptions
    {
        internal string TitleReplacement;
        internal string SeoShortenId;
        internal string SeoUrlMode;
        internal bool AlwaysShowPageId;
    }
}
