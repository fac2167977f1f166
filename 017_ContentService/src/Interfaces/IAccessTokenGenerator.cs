/*
 * Produces an access token string from a seed the caller supplies.
 */
namespace ContentService.Interfaces
{
    public interface IAccessTokenGenerator
    {
        string GetTokenWithSeed(string seed);
    }
}
