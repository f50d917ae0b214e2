/*
 * Portal alias usage settings, including whether child pages inherit the alias.
 */
namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    public enum PortalAliasUsageTypes
    {
        Default,
        ChildPagesInherit, 
        ChildPagesDoNotInherit,
        InheritedFromParent
    }
}
