/*
 * Builds a token by joining the seed and a fresh lowercase GUID with a slash and Base64-encoding
 * the UTF-8 bytes, so equal seeds still give different tokens.
 */
using System;
using System.Text;
using ContentService.Interfaces;

namespace ContentService.Stubs
{
    public class DefaultTokenGenerator : IAccessTokenGenerator
    {
        public string GetTokenWithSeed(string seed)
        {
            string text = string.Format(
                "{0}/{1}",
                seed,
                Guid.NewGuid().ToString().ToLower()
                );
            var res = Convert.ToBase64String(
                 Encoding.UTF8.GetBytes(text)
                );

            return res;
        }
    }
}
