/*
 * Defines three internal UrlSource values: Name, Description and MetaTitle.
 */
using DotNetNuke;
using branoRo.DNN.Modules.UrlMaster;

namespace branoRo.DNN.Modules.CatalookUrlProvider.Entities
{
    internal enum UrlSource
    {
        Name,
        Description,
        MetaTitle
    }
}
