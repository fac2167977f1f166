/*
 * Fetches resources over HTTP with HttpWebRequest, running each fetch on the thread pool. Info
 * calls send HEAD and content calls send GET, and a HEAD that throws is retried once as GET. The
 * response body is copied into memory before the response is disposed. AuthorizeOnTheSite logs in
 * with a JSON POST and stores the session id from the Set-Cookie header. CreateRequest then
 * attaches that id as a cookie to requests for hosts that IsSiteResource accepts. WebExceptions in
 * a fetch become NetError results with an error code, and other exceptions become UnknownError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Client.Windows.Common.Services;
using Newtonsoft.Json;

namespace Client.Windows.Common.DataProviders
{
    // Провайдер данных через сеть HTTP
    internal class HttpDataProvider : IHttpDataProvider
    {
        #region Поля и конструктор

        /// <summary>
        /// Session id captured by AuthorizeOnTheSite; while it is null or empty, CreateRequest
        /// sends no cookie.
        /// </summary>
        public string PeltenoSiteSession { get; set; }

        /// <summary>
        /// Used to look up another provider when the override check reports a rewritten address.
        /// </summary>
        private readonly IDataProviderService _dataProviderService;

        public HttpDataProvider(IDataProviderService dataProviderService)
        {
            _dataProviderService = dataProviderService;
        }

        #endregion

        #region IDataProvider methods

        public Task<ResourceResult> GetResourceInfo(Uri resourceUri)
        {
            // If the override check reports a match, possibly after rewriting resourceUri through
            // ref, the request goes to whichever provider the service picks for that address.
            if (CheckForPeltenoOverridenResource(ref resourceUri))
            {
                return _dataProviderService.GetProviderForResource(resourceUri).GetResourceInfo(resourceUri);
            }
            // Info requests fetch headers only, so Data and DataStream stay null.
            return GetResource(resourceUri, false, false);
        }

        public Task<ResourceResult> GetResourceData(Uri resourceUri)
        {
            if (CheckForPeltenoOverridenResource(ref resourceUri))
            {
                return _dataProviderService.GetProviderForResource(resourceUri).GetResourceData(resourceUri);
            }
            return GetResource(resourceUri, true, false);
        }

        public Task<ResourceResult> GetResourceStream(Uri resourceUri)
        {
            if (CheckForPeltenoOverridenResource(ref resourceUri))
            {
                return _dataProviderService.GetProviderForResource(resourceUri).GetResourceStream(resourceUri);
            }
            return GetResource(resourceUri, false, true);
        }

        // Получить поток по адресу с указанными отсечками 
        public Task<ResourceResult> GetResourceStreamRange(Uri resourceUri, long from, long to)
        {
            if (CheckForPeltenoOverridenResource(ref resourceUri))
            {
                // from and to are not forwarded, so both branches return the whole resource.
                return _dataProviderService.GetProviderForResource(resourceUri).GetResourceStream(resourceUri);
            }
            return GetResource(resourceUri, false, true);
        }

        #endregion
         
        #region Авторизация на странице

        // Post запрос для авторизации на сайте по логину и паролю
        public async Task<bool> AuthorizeOnTheSite(String login, String password)
        {
            // A single POST with a JSON body; the response is used only for its cookie header.
            var request = (HttpWebRequest)WebRequest.Create(new Uri("https://api.bookshop.example/1.0/admin/sso_login.json"));
            request.Method = "POST";
            request.ContentType = "application/json";

            try
            {
                // The body has to be written to the request stream before GetResponseAsync sends
                // the request.
                Stream s = await request.GetRequestStreamAsync();
                // Serialises as an object with "loginOrEmail" and "password" properties; the
                // second takes its name from the variable.
                string json = JsonConvert.SerializeObject(new { loginOrEmail = login, password});
                byte[] jsonBytes = Encoding.UTF8.GetBytes(json);
                s.Write(jsonBytes, 0, jsonBytes.Length);

                // With HttpWebRequest, a non-success status makes GetResponseAsync throw
                // WebException, which ends in false.
                var response = await request.GetResponseAsync();
                String cookie = ((HttpWebResponse)response).Headers["Set-Cookie"];
                if (cookie == null)
                {
                    return false;
                }

                // Ищем идентификатор сессии в ответе
                Regex regex = new Regex(@"PHPSESSID=(?<session>\S+);");
                // A header such as "PHPSESSID=abc123; path=/" yields "abc123"; the id must be
                // followed by a semicolon to match.
                Match match = regex.Match(cookie);

                if (match.Success)
                {
                    String session = match.Groups["session"].Value;
                    // A later successful login replaces the stored id.
                    PeltenoSiteSession = session;
                    return true;
                }
            }
            catch (WebException)
            {
                // Exceptions of other types are not caught and fault the returned task.
                return false;
            }

            return false;
        }

        // Определяет принадлежность адреса сайту магазина
        public bool IsSiteResource(Uri uri)
        {
            // Only the bare domain and the four listed subdomains match; any other subdomain does
            // not. Port and path are not part of Host.
            var regex = new Regex(@"^((portal|user|www|api)\.)?bookshop\.example$");
            return regex.IsMatch(uri.Host);
        }

        // Определяет авторизованость сессии на сайте
        public async Task<bool> IsSiteAuthorized()
        {
            // Sends HEAD, or GET if HEAD throws, to the login address with the session cookie; the
            // session counts as authorized only when this maps to an Ok result.
            ResourceResult res = await GetResourceInfo(new Uri("https://api.bookshop.example/1.0/admin/sso_login.json"));
            return res.Status == ResourceResultStatus.Ok;
        }

        // Получить куки PHP SESSION ID
        public Cookie GetSiteCookie()
        {
            // The cookie carries whatever id is stored, even null; CreateRequest calls this only
            // when one is set.
            return new Cookie("PHPSESSID", PeltenoSiteSession);
        }

        #endregion

        private bool CheckForPeltenoOverridenResource(ref Uri uri)
        {
            return false;
        }

        // Получить успешный ответ или информацию об ошибке
        private Task<ResourceResult> GetResource(Uri resourceUri, bool withData, bool withStream)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // Info calls use HEAD so that no body is downloaded.
                    bool getcontent = withData || withStream;

                    String method = getcontent ? "GET" : "HEAD";
                    HttpWebResponse response;
                    try
                    {
                        HttpWebRequest request = CreateRequest(resourceUri, method);
                        // Only this first attempt gets the 5000 ms timeout; the GET fallback keeps
                        // the request's default.
                        request.Timeout = 5000;
                        response = (HttpWebResponse)request.GetResponse();
                    }
                    catch (WebException)
                    {
                        // A WebException on HEAD, including from servers that reject HEAD,
                        // triggers one GET retry. A failing GET reaches the outer WebException
                        // handler.
                        if (method != "GET")
                        {
                            response = (HttpWebResponse)CreateRequest(resourceUri, "GET").GetResponse();
                        }
                        else
                        {
                            throw;
                        }
                    }

                    using (response)
                    {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var properties = new Dictionary<String, Object>();

                        // Only the media type is kept: "text/html; charset=utf-8" gives
                        // "text/html", and an empty type falls back to "text/html".
                        String[] parts = response.ContentType.Split(';');
                        if (parts.Length >= 1)
                        {
                            String type = parts[0].Replace(" ", "");
                            properties.Add("type", String.IsNullOrEmpty(type) ? "text/html" : type);
                        }

                        // ContentLength is -1 when the response states no length.
                        properties.Add("size", response.ContentLength);
                        properties.Add("exportable", true);
                        properties.Add("printable", true);

                        // The whole header collection is passed through as one object under
                        // "headers".
                        properties.Add("headers", response.Headers);

                        Stream stream = null;
                        Byte[] data = null;
                        if (getcontent)
                        {
                            // Мы обязаны выделить новый поток, т.к. после закрытия запроса заканчивает 
                            // существование и ActualStream, в итоге при ловле Exception вернем ошибочный поток
                            var newStream = new MemoryStream();
                            var actualStream = response.GetResponseStream();
                            if (actualStream == null)
                            {
                                // A missing body stream is reported as NetError, keeping the
                                // properties already collected.
                                return new ResourceResult {Status = ResourceResultStatus.NetError, Address = resourceUri.ToString(), Properties = properties};
                            }
                            actualStream.CopyTo(newStream);
                            // Rewound so the returned stream starts at the first byte; ToArray for
                            // Data does not depend on the position.
                            newStream.Position = 0;

                            if (withData)
                            {
                                data = newStream.ToArray();
                            }

                            if (withStream)
                            {
                                stream = newStream;
                            }
                        }


                        return new ResourceResult { Status = ResourceResultStatus.Ok, Address = resourceUri.ToString(), Properties = properties, Data = data, DataStream = stream};
                    }
                    if (response.StatusCode == HttpStatusCode.MovedPermanently
                        || response.StatusCode == HttpStatusCode.MovedPermanently)
                    {
                        return new ResourceResult { Status = ResourceResultStatus.Moved, Address = response.Headers["Location"] };// Возможная проблема c настройкой Allow Auto Redirect
                    }

                    // Если запрос получен, но ответ без данных(в потоке нет содержимого), вернуть пустой объект
                    if (response.StatusCode == HttpStatusCode.NoContent)
                    {
                        var properties = new Dictionary<String, Object>();

                        String[] parts = response.ContentType.Split(';');
                        if (parts.Length >= 1)
                        {
                            String type = parts[0].Replace(" ", "");
                            properties.Add("type", String.IsNullOrEmpty(type) ? "text/html" : type);
                        }

                        // Size is set to 0 here rather than taken from ContentLength.
                        properties.Add("size", 0);
                        properties.Add("exportable", true);
                        properties.Add("printable", true);

                        properties.Add("headers", response.Headers);
                        return new ResourceResult { Status = ResourceResultStatus.Ok, Address = resourceUri.ToString(), Properties = properties, Data = null, DataStream = null };
                    }

                    // Any other status that did not throw, such as another 2xx code, yields
                    // UnknownError with no address or message.
                    return new ResourceResult { Status = ResourceResultStatus.UnknownError };
                    }
                }
                catch (WebException ex)
                {
                    ResourceResultStatusErrorCode errorCode;
                    // DNS and connection failures become NoInternet; timeouts, protocol errors and
                    // all other cases become Unknown.
                    switch (ex.Status)
                    {
                        case WebExceptionStatus.NameResolutionFailure:
                        case WebExceptionStatus.ConnectFailure:
                            errorCode = ResourceResultStatusErrorCode.NoInternet;
                            break;
                        default:
                            errorCode = ResourceResultStatusErrorCode.Unknown;
                            break;
                    }

                    return new ResourceResult
                    {
                        Status = ResourceResultStatus.NetError,
                        Properties = new Dictionary<String, Object> { { "error", ex.Message }, { "code", errorCode } }
                    };
                }
                catch (Exception)
                {
                    // Non-network exceptions collapse into UnknownError without their message.
                    return new ResourceResult { Status = ResourceResultStatus.UnknownError };
                }
            });
        }

        // Создаем запрос для указанного адреса, если же адрес относится к сайту магазина, то добавляется куки сессии
        private HttpWebRequest CreateRequest(Uri uri, string method)
        {
            // A request object serves one attempt only, which is why the GET fallback calls this
            // again.
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;

            if (IsSiteResource(uri) && !String.IsNullOrEmpty(PeltenoSiteSession))
            {
                // A fresh container per request holds only the session cookie, scoped to this URI,
                // so cookies set by responses are not carried to later requests.
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(uri, GetSiteCookie());
            }

            return request;
        }

        public Task<ResourceResult> GetResourceRemoteStream(Uri resourceUri)
        {
            // Goes straight to GetResource without the override check, as a GET whose body comes
            // back only as a stream.
            return GetResource(resourceUri, false, true);
        }
    }
}
