/*
 * Contract for mapping a raw URI string to a typed classification result.
 */
namespace Client.Data.Interfaces
{
    public interface IUriTranslator
    {
        UriTranslateResult TranslateUri(string uri);
    }
}
