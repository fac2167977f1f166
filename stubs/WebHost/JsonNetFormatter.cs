// Part of the Microsoft.AspNet.WebApi.Owin stand-in (UseWebApi): Web API 5 formats JSON with the
// application's Json.NET, while Mono's Web API assemblies format it with a private older copy that
// does not see Newtonsoft.Json 13's [JsonProperty] names. UseWebApi puts this formatter, over
// Newtonsoft.Json 13, in the place of the JSON formatter.
extern alias webapiformatting;

using System;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using webapiformatting::System.Net.Http.Formatting;

namespace Owin
{
    internal class JsonNetFormatter : MediaTypeFormatter
    {
        private readonly JsonSerializer _serializer = JsonSerializer.Create(new JsonSerializerSettings());

        public JsonNetFormatter()
        {
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/json"));
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("text/json"));
            SupportedEncodings.Add(new UTF8Encoding(false, true));
        }

        public override bool CanReadType(Type type)
        {
            return true;
        }

        public override bool CanWriteType(Type type)
        {
            return true;
        }

        public override Task<object> ReadFromStreamAsync(Type type, Stream readStream, HttpContentHeaders contentHeaders, IFormatterLogger formatterLogger)
        {
            using (var reader = new JsonTextReader(new StreamReader(readStream, Encoding.UTF8)))
                return Task.FromResult(_serializer.Deserialize(reader, type));
        }

        public override Task WriteToStreamAsync(Type type, object value, Stream writeStream, HttpContentHeaders contentHeaders, TransportContext transportContext)
        {
            var writer = new StreamWriter(writeStream, new UTF8Encoding(false));
            _serializer.Serialize(writer, value, type);
            writer.Flush();
            return Task.CompletedTask;
        }
    }
}
