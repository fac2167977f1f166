// Stand-in for the Owin IAppBuilder and the extension methods that 020 WebServer.Configure calls
// (UseCors from Microsoft.Owin.Cors, MapSignalR from the SignalR server, UseWebApi from
// Microsoft.AspNet.WebApi.Owin). Each adds one step to the request pipeline that WebApp.Start runs
// on its HttpListener, in the order the steps were added.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.SignalR.Hosting;
using Microsoft.Owin.Cors;
using Microsoft.Owin.Hosting;

namespace Owin
{
    /// <summary>A pipeline step: the request's context and the rest of the pipeline.</summary>
    public delegate Task PipelineStep(HttpListenerContext context, Func<Task> next);

    public interface IAppBuilder
    {
        IAppBuilder Use(object middleware, params object[] args);
    }

    internal class AppBuilder : IAppBuilder
    {
        internal readonly List<PipelineStep> Steps = new List<PipelineStep>();

        public IAppBuilder Use(object middleware, params object[] args)
        {
            Steps.Add((PipelineStep)middleware);
            return this;
        }
    }

    public static class CorsExtensions
    {
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            return app.Use((PipelineStep)options.Apply);
        }
    }

    public static class OwinExtensions
    {
        public static IAppBuilder MapSignalR(this IAppBuilder app)
        {
            return MapSignalR(app, "/signalr");
        }

        public static IAppBuilder MapSignalR(this IAppBuilder app, string path)
        {
            var handler = new SignalRHandler(path);
            return app.Use((PipelineStep)handler.Handle);
        }
    }

    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            var handler = new WebApiHandler(configuration);
            return app.Use((PipelineStep)handler.Handle);
        }
    }
}
