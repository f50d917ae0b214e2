/*
 * Two enums, each with values 0 and 1: one picks the source of a property type's URL text, the
 * other its URL style.
 */
namespace branoRo.PropertyAgent.ModuleFriendlyUrlProvider.Entities
{
    internal enum PropertyTypeUrlSource
    {
        PropertyTypeName = 0,
        PropertyTypeDescription = 1
    }

    internal enum PropertyTypeUrlStyle
    {
        PropertyTypeName = 0,
        PropertyTypeHierarchy = 1
    }
}
