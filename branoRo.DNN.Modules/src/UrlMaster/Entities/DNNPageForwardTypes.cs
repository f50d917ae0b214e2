/*
 * Ways a page request is forwarded: none, temporary or permanent redirect.
 */
namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    public enum DNNPageForwardTypes
    {
        NoForward,
        Redirect302,
        Redirect301
    }
}
