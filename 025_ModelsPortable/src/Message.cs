/*
 * Defines message models: a Message with parent, author, channel, timestamps and polymorphic
 * options, plus batch request and response shapes for create, update and delete. When read from
 * JSON, Options goes through MessageOptionsValueConverter, which picks EpubMessageOptions,
 * PdfMessageOptions or InvalidMessageOptions from the "type" field and then fills it. Batch
 * requests send ids and bodies; responses list successes per action as Message objects and
 * failures as an id with an error code and message.
 */
using System;
using ContentService.Portable.Interfaces;
using Newtonsoft.Json;

namespace Models.Portable
{
    public class Message : IEntity
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Parent nests a whole Message, so a reply chain arrives as nested objects.
        /// </summary>
        [JsonProperty("parent")]
        public Message Parent { get; set; }

        [JsonProperty("uri")]
        public string Uri { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("user")]
        public User CreatedBy { get; set; }

        [JsonProperty("channel")]
        public Channel Channel { get; set; }

        /// <summary>
        /// All timestamps are nullable, so absent fields read as null; LocalCreatedAt maps to
        /// "clientCreatedAt".
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("clientCreatedAt")]
        public DateTime? LocalCreatedAt { get; set; }

        [JsonProperty("updatedAt")]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Json.NET cannot create the interface type itself, so this converter chooses the concrete
        /// class.
        /// </summary>
        [JsonProperty("options")]
        [JsonConverter(typeof(MessageOptionsValueConverter))]
        public IMessageOptions Options { get; set; }

        [JsonProperty("deletedAt")]
        public DateTime? DeletedAt { get; set; }

        public static explicit operator Message(string id)
        {
            return new Message { Id = id };
        }
    }

    public class MessageActionError
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("error")]
        public Error Details { get; set; }
    }

    public class MessageActionResult
    {
        [JsonProperty("success")]
        public System.Collections.Generic.List<Message> Success { get; set; }

        [JsonProperty("errors")]
        public System.Collections.Generic.List<MessageActionError> Errors { get; set; }
    }

    public class MessageBatchResponse
    {
        [JsonProperty("create")]
        public MessageActionResult Created { get; set; }

        [JsonProperty("update")]
        public MessageActionResult Updated { get; set; }

        [JsonProperty("delete")]
        public MessageActionResult Deleted { get; set; }
    }

    public class MessageBatchRequest
    {
        /// <summary>
        /// Lists start empty so callers can add entries directly, and an unused action is sent as
        /// an empty array rather than null.
        /// </summary>
        public MessageBatchRequest()
        {
            Created = new System.Collections.Generic.List<CreateMessageRequest>();
            Updated = new System.Collections.Generic.List<UpdateMessageRequest>();
            Deleted = new System.Collections.Generic.List<string>();
        }

        [JsonProperty("create")]
        public System.Collections.Generic.List<CreateMessageRequest> Created { get; set; }

        [JsonProperty("update")]
        public System.Collections.Generic.List<UpdateMessageRequest> Updated { get; set; }

        [JsonProperty("delete")]
        public System.Collections.Generic.List<string> Deleted { get; set; }
    }

    public class Error
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

    }

    public class UpdateMessageRequest
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("body")]
        public string Body { get; set; }
    }

    /// <summary>
    /// Parent and channel are given as id strings here, while Message nests full objects.
    /// </summary>
    public class CreateMessageRequest
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("parent")]
        public string ParentId { get; set; }

        [JsonProperty("uri")]
        public string Uri { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("channel")]
        public string ChannelId { get; set; }

        /// <summary>
        /// Typed as the concrete MessageOptions, so Epub or Pdf subclasses can be assigned.
        /// </summary>
        [JsonProperty("options")]
        public MessageOptions Options { get; set; }
    }

    public interface IMessageOptions
    {
        string Type { get; set; }
    }

    /// <summary>
    /// Stands for any options whose type is not "epub" or "pdf". Type has no JsonProperty, but
    /// Json.NET matches "type" to it case-insensitively when populating.
    /// </summary>
    public class InvalidMessageOptions : IMessageOptions
    {
        public string Type { get; set; }
    }

    public class MessageOptions : IMessageOptions
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("quote")]
        public string Quote { get; set; }

        [JsonProperty("page_number")]
        public int PageNumber { get; set; }
    }

    public class EpubMessageOptions : MessageOptions
    {
        [JsonProperty("start")]
        public int Start { get; set; }

        [JsonProperty("length")]
        public int Length { get; set; }
    }

    public class PdfMessageOptions : MessageOptions
    {
        [JsonProperty("rects")]
        public int[] Rects { get; set; }

        [JsonProperty("rect")]
        public Models.Portable.Geometry.RectangleF Rect { get; set; }

        [JsonProperty("wordrects")]
        public WordRect[] WordRects { get; set; }
    }

    public struct WordRect
    {
        [JsonProperty("rectf")]
        public Models.Portable.Geometry.RectangleF RectangleF { get; set; }

        [JsonProperty("word")]
        public string Word { get; set; }
    }

    internal class MessageOptionsValueConverter : Newtonsoft.Json.Converters.CustomCreationConverter<IMessageOptions>
    {
        /// <summary>
        /// Always throws. ReadJson below never calls this overload; it uses the two-argument
        /// Create, which can inspect the JSON.
        /// </summary>
        public override IMessageOptions Create(Type objectType)
        {
            throw new NotSupportedException();
        }

        public IMessageOptions Create(Type objectType, Newtonsoft.Json.Linq.JObject jObject)
        {
            // A missing "type" or a JSON null gives null here, which ends in InvalidMessageOptions
            // like any unknown string; {"type":"pdf"} yields PdfMessageOptions.
            string sType = (string)jObject.Property("type");
            switch (sType)
            {
                case "epub":
                    return new EpubMessageOptions();
                case "pdf":
                    return new PdfMessageOptions();
                default:
                    return new InvalidMessageOptions();
            }
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            // A JSON null for options leaves Options null instead of creating an instance.
            if (reader.TokenType == Newtonsoft.Json.JsonToken.Null)
                return null;

            // Loading the JObject consumes the object from the reader, so a second reader over the
            // JObject is needed to populate the chosen instance.
            Newtonsoft.Json.Linq.JObject jObject = Newtonsoft.Json.Linq.JObject.Load(reader);
            Newtonsoft.Json.JsonReader propertyReader = jObject.CreateReader();
            IMessageOptions target = Create(objectType, jObject);
            // Populate fills the new instance through its own JsonProperty mappings. Under default
            // settings, keys that type lacks, such as "rects" on epub options, are ignored.
            serializer.Populate(propertyReader, target);
            return target;
        }
    }
}
