// Stand-in for Microsoft.Owin.Hosting (WebApp.Start, StartOptions) over System.Net.HttpListener:
// it builds the pipeline from the startup action, listens on the start URLs and runs every request
// through the pipeline steps in order; a request that no step answers gets 404. Disposing the
// result stops the listener.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting
{
    /// <summary>
    /// This stub keeps only Urls; the Katana StartOptions also has settings such as Port,
    /// ServerFactory and AppStartup, none of which exists or is honoured here.
    /// </summary>
    public class StartOptions
    {
        public StartOptions(string url)
        {
            Urls.Add(url);
        }

        public IList<string> Urls { get; } = new List<string>();
    }

    public static class WebApp
    {
        public static IDisposable Start(StartOptions options, Action<IAppBuilder> startup)
        {
            var app = new AppBuilder();
            startup(app);
            var host = new ListenerHost(app.Steps);
            foreach (var url in options.Urls)
                host.Listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            host.Start();
            return host;
        }
    }

    internal class ListenerHost : IDisposable
    {
        internal readonly HttpListener Listener = new HttpListener();
        private readonly List<PipelineStep> _steps;

        public ListenerHost(List<PipelineStep> steps)
        {
            _steps = steps;
        }

        public void Start()
        {
            Listener.Start();
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await Listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    if (!Listener.IsListening) return;
                    continue;
                }
                var ignored = Task.Run(() => Process(context));
            }
        }

        private async Task Process(HttpListenerContext context)
        {
            try
            {
                await Run(context, 0).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Trace.WriteLine("WebHost: request " + context.Request.Url + " failed: " + e);
                try
                {
                    context.Response.StatusCode = 500;
                }
                catch (Exception)
                {
                    // headers already sent
                }
            }
            finally
            {
                try { context.Response.Close(); } catch (Exception) { }
            }
        }

        private Task Run(HttpListenerContext context, int index)
        {
            if (index >= _steps.Count)
            {
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            }
            return _steps[index](context, () => Run(context, index + 1));
        }

        public void Dispose()
        {
            try
            {
                Listener.Stop();
                Listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
