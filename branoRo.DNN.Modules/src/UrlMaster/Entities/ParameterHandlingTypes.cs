/*
 * Two parameter handling choices: OrderedParameters or FirstParameterLast.
 */
namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    public enum ParameterHandlingTypes
    {
        OrderedParameters,
        FirstParameterLast
    }
}
