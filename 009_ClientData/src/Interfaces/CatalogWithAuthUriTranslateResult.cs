/*
 * Immutable result for a URI carrying both a catalog id and an entrance code, tagged
 * CatalogUriWithEntranceCode; the translator fills both strings from named regex groups and passes
 * true for SuccessEntraceCode.
 */
namespace Client.Data.Interfaces
{
    public class CatalogWithAuthUriTranslateResult : UriTranslateResult
    {
        private readonly string _catalogId;
        private readonly string _entranceCode;
        private readonly bool _successEntraceCode;

        public CatalogWithAuthUriTranslateResult(string catalogId, string entranceCode, bool successEntraceCode) : base(UriType.CatalogUriWithEntranceCode)
        {
            _catalogId = catalogId;
            _entranceCode = entranceCode;
            _successEntraceCode = successEntraceCode;
        }

        public string CatalogId { get { return _catalogId; } }

        public string EntranceCode { get { return _entranceCode; } }
        public bool SuccessEntraceCode { get { return _successEntraceCode; } }
    }
}
