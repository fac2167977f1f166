/*
 * Discriminator values, one per UriTranslateResult subclass, used to choose the cast.
 */
namespace Client.Data.Interfaces
{
    public enum UriType
    {
        Unknown,
        AuthUriWithEntranceCode,
        CatalogUriWithEntranceCode
    }
}
