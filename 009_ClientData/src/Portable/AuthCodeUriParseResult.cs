/*
 * Mutable outcome of parsing an auth-callback URI: match flag, code and wrong-code flag.
 */
namespace Client.Data.Portable
{
    public class AuthCodeUriParseResult
    {
        public bool Success { get; set; }
        public bool IsWrongCode { get; set; }
        public string Code { get; set; }
    }
}
