/*
 * Choices for requests to deleted pages: permanent redirect home, or 404.
 */
namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    public enum DeletedTabHandlingTypes
    {
        Do301RedirectToPortalHome, 
        Do404Error,
    }
}
