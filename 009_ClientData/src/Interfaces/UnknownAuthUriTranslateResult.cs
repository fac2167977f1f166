/*
 * Result returned when a URI matches none of the translator's patterns.
 */
namespace Client.Data.Interfaces
{
    public class UnknownAuthUriTranslateResult : UriTranslateResult
    {
        public UnknownAuthUriTranslateResult() : base(UriType.Unknown)
        {
        }
    }
}
