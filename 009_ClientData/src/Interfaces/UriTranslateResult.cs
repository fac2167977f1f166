/*
 * Base for translation results; the UriType set by each subclass constructor identifies the
 * concrete result type.
 */
namespace Client.Data.Interfaces
{
    public abstract class UriTranslateResult
    {
        private readonly UriType _uriType;

        protected UriTranslateResult(UriType uriType)
        {
            _uriType = uriType;
        }

        public UriType UriType { get { return _uriType; } }
    }
}
