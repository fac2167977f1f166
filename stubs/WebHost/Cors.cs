// Stand-in for Microsoft.Owin.Cors.CorsOptions (only AllowAll, which 020 WebServer uses): any
// origin, header and method, with credentials. A preflight request is answered here; every other
// request gets the allow headers and goes on down the pipeline.
using System;
using System.Net;
using System.Threading.Tasks;

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        public static CorsOptions AllowAll { get; } = new CorsOptions();

        internal Task Apply(HttpListenerContext context, Func<Task> next)
        {
            var request = context.Request;
            var response = context.Response;
            var origin = request.Headers["Origin"];
            if (string.IsNullOrEmpty(origin))
                return next();

            response.AddHeader("Access-Control-Allow-Origin", origin);
            response.AddHeader("Access-Control-Allow-Credentials", "true");

            var preflightMethod = request.Headers["Access-Control-Request-Method"];
            if (request.HttpMethod == "OPTIONS" && !string.IsNullOrEmpty(preflightMethod))
            {
                response.AddHeader("Access-Control-Allow-Methods", preflightMethod);
                var requestedHeaders = request.Headers["Access-Control-Request-Headers"];
                if (!string.IsNullOrEmpty(requestedHeaders))
                    response.AddHeader("Access-Control-Allow-Headers", requestedHeaders);
                response.StatusCode = 200;
                response.Close();
                return Task.CompletedTask;
            }
            return next();
        }
    }
}
