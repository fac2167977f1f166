/*
 * Sets the process-wide default web proxy from the service's proxy configuration. When a proxy is
 * specified, its address is formatted by ProxyConfigFormatter, and credentials are attached only
 * if a user name is present. Otherwise an empty WebProxy is set. Errors are counted in metrics and
 * swallowed.
 */
using System;
using System.Net;

namespace ContentService.Service.Tools
{
    using System.Threading.Tasks;

    using global::ContentService.AppMetrics;

    using global::ContentService.Service.Helpers;

    using global::Portable.Core.Models;

    public static class UpdateProxyTool
    {
        public static void Run(PelmeMex service)
        {
            // Run blocks on RunAsync. Because RunAsync catches its own exceptions, Wait does not
            // throw on configuration or formatting failures.
            RunAsync(service).Wait();
        }

        public static async Task RunAsync(PelmeMex service)
        {
            try
            {
                var proxyConfig = await service.Config.GetProxy();

                // set global proxy
                WebProxy proxy;
                if (ProxyConfigFormatter.IsSpecified(proxyConfig))
                {
                    proxy = new WebProxy(ProxyConfigFormatter.ToRfc(proxyConfig));
                    if (!string.IsNullOrEmpty(proxyConfig.UserName))
                    {
                        proxy.Credentials = new NetworkCredential(proxyConfig.UserName, proxyConfig.Password);
                    }
                    else
                    {
                        proxy.Credentials = null;
                    }
                }
                else
                {
                    // A WebProxy without an address sends requests directly rather than through a
                    // proxy.
                    proxy = new WebProxy();
                }

                WebRequest.DefaultWebProxy = proxy;

            }
            catch (Exception e)
            {
                MetricsAggregator.Increment(e);
            }
        }
    }
}
