/*
 * Post-processing scope: every element, or links only.
 */
namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    public enum PostProcessElementTypes
    {
        All,
        LinksOnly
    }
}
