/*
 * Immutable result for a matched auth-callback URI, tagged AuthUriWithEntranceCode; when the
 * translator rejects the code, EntranceCode is null and SuccessEntraceCode is false.
 */
namespace Client.Data.Interfaces
{
    public class AuthUriTranslateResult : UriTranslateResult
    {
        private readonly string _entranceCode;
        private readonly bool _successEntraceCode;

        public AuthUriTranslateResult(string entranceCode, bool successEntraceCode) : base(UriType.AuthUriWithEntranceCode)
        {
            _entranceCode = entranceCode;
            _successEntraceCode = successEntraceCode;
        }

        public string EntranceCode { get { return _entranceCode; } }
        public bool SuccessEntraceCode { get { return _successEntraceCode; } }
    }
}
