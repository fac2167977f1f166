/*
 * Tags which kind of bundle attribute dictionary is meant; values set explicitly.
 */
namespace Client.BundleServices.Portable.Enums
{
    public enum BundleAttributeDictionaryType
    {
        Properties = 0x01,
        Information = 0x02
    }
}
