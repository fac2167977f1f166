/*
 * Five key kinds with implicit values zero through four, GrdV1 first.
 */
namespace Portable.Core.Enums
{
    public enum KeyType
    {
        GrdV1,
        GrdV2,
        GrdV1Jc,
        Demo,
        Sk
    }
}
