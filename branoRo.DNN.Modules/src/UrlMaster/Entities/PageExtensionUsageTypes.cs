/*
 * Options for page extension use: always, pages only, or never.
 */
namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    public enum PageExtensionUsageTypes
    {
        AlwaysUse,
        PageOnly,
        Never
    }
}
