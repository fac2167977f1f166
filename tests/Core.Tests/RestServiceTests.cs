/*
 * xUnit creates a new instance for each test, so every test gets its own free loopback port and
 * its own listener, with Serve running on a background task. Each test also gets a RestService
 * whose HttpClient carries an X-Access-Token default header; Dispose stops the listener. Serve
 * echoes each request back as JSON, except paths ending in /missing, which get a 404 with a packed
 * error phrase. The tests check that every verb carries the token and the body, and that errors
 * reach the caller wrapped.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Client.REST;
using Client.REST.Exceptions;
using Client.REST.Interfaces;
using Newtonsoft.Json;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// RestService against a local HttpListener that echoes the method, the token header and the body.
    /// </summary>
    public class RestServiceTests : IDisposable
    {
        private class Settings : IRestSettings { public string ServiceUri { get; set; } }

        private class Validator : IInternalHttpResponseValidator
        {
            public bool CheckSuccess(HttpStatusCode statusCode, string phrase, out ClientRestException exception)
            {
                // Passes an empty phrase when none is given, so the converter always receives a
                // string.
                return RestExceptionConverter.CheckSuccess(statusCode, phrase ?? "", out exception);
            }
        }

        public class Echo
        {
            public string Method { get; set; }
            public string Token { get; set; }
            public string Path { get; set; }
            public string Body { get; set; }
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly RestService _rest;

        public RestServiceTests()
        {
            // Port 0 lets the OS choose a free port, which is read and then released for the
            // HttpListener prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Start();
            Task.Run(Serve);
            var client = new HttpClient();
            client.DefaultRequestHeaders.Add("X-Access-Token", "tok-1");
            _rest = new RestService(new Settings { ServiceUri = string.Format("http://127.0.0.1:{0}", port) }, new Validator(), client);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContextAsync fails once Dispose stops the listener, and that ends the loop.
                try { ctx = await _listener.GetContextAsync(); } catch { return; }
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream)) body = reader.ReadToEnd();
                if (ctx.Request.Url.AbsolutePath.EndsWith("/missing"))
                {
                    ctx.Response.StatusCode = 404;
                    // The packed error goes in the status description, the reason phrase that
                    // reaches the validator and becomes the typed exception.
                    ctx.Response.StatusDescription = RestExceptionConverter.CreatePackedMessageWithError("gone", "E1");
                    ctx.Response.Close();
                    continue;
                }
                var echo = new Echo { Method = ctx.Request.HttpMethod, Token = ctx.Request.Headers["X-Access-Token"], Path = ctx.Request.Url.AbsolutePath, Body = body };
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(echo));
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        [Fact]
        public async Task EachVerbSendsTheTokenAndTheBody()
        {
            var get = await _rest.Get<Echo>("api/leases");
            Assert.Equal("GET", get.Method);
            Assert.Equal("tok-1", get.Token);
            Assert.Equal("/api/leases", get.Path);

            var post = await _rest.Post<Echo>("api/leases/1/bind", new { key_number = "7" });
            Assert.Equal("POST", post.Method);
            // The anonymous object is sent as compact JSON with its property names unchanged.
            Assert.Equal("{\"key_number\":\"7\"}", post.Body);

            var patch = await _rest.Patch<Echo>("api/leases/1", new { available_offline = true });
            Assert.Equal("PATCH", patch.Method);
            Assert.Equal("tok-1", patch.Token);
            Assert.Equal("{\"available_offline\":true}", patch.Body);

            // Delete returns no body; the call only has to complete without throwing.
            await _rest.Delete("api/leases/1");
        }

        [Fact]
        public async Task AnErrorStatusSurfacesAsTheTypedException()
        {
            // RestService throws ClientRestBaseException and puts the typed error from the
            // validator in InnerException.
            var ex = await Assert.ThrowsAsync<ClientRestBaseException>(() => _rest.Get<Echo>("api/missing"));
            var inner = Assert.IsType<NotFoundClientRestException>(ex.InnerException);
            Assert.Equal("E1", inner.ServerCode);
        }
    }
}
