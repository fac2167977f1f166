/*
 * Models channel messages whose options payload varies by kind. IMessageOptions is the common
 * contract. MessageOptions adds the shared fields and value equality, and the epub, pdf and html
 * subclasses add fields of their own. When a ChannelMessage is deserialized,
 * MessageOptionsValueConverter reads its options object once, picks a concrete class from the type
 * field, then fills that instance from the same object. Equality compares the shared fields plus
 * each subclass's extras and never matches instances of different classes.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalraRex
{
    public interface IMessageOptions
    {
        [JsonProperty("type")]
        string Type { get; set; }
    }

    public class InvalidMessageOptions : IMessageOptions
    {
        public string Type { get; set; }
    }

    public abstract class MessageOptions : IMessageOptions
    {
        /// <summary>
        /// Lets a subclass fix its type tag; the parameterless constructor leaves Type for
        /// deserialization to set.
        /// </summary>
        protected MessageOptions(string type)
        {
            Type = type;
        }

        protected MessageOptions()
        {
        }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("quote")]
        public string Quote { get; set; }

        [JsonProperty("page_number")]
        public int PageNumber { get; set; }

        #region equals override

        /// <summary>
        /// Compares type, text, quote and page number, with strings compared ordinally; Body takes
        /// no part, so two options that differ only in Body are equal.
        /// </summary>
        protected bool Equals(MessageOptions other)
        {
            return string.Equals(Type, other.Type) &&
                   string.Equals(Text, other.Text) &&
                   string.Equals(Quote, other.Quote) &&
                   PageNumber == other.PageNumber;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an EpubMessageOptions never equals a
            // PdfMessageOptions, even when the shared fields match.
            if (obj.GetType() != GetType()) return false;
            return Equals((MessageOptions)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplies by 397 and xors in each field, with unchecked letting overflow wrap;
                // null strings count as 0, so with all strings null and PageNumber 5 the hash is
                // ((0*397^0)*397^0)*397^5 = 5.
                var hashCode = (Type != null ? Type.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Text != null ? Text.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Quote != null ? Quote.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ PageNumber;
                return hashCode;
            }
        }

        #endregion
    }

    public class HtmlMessageOptions : MessageOptions
    {
        [JsonProperty("html")]
        public string Html { get; set; }
    }

    public class EpubMessageOptions : MessageOptions
    {
        /// <summary>
        /// Sets Type to epub, which the converter's Populate then replaces with the same JSON value
        /// that selected this class.
        /// </summary>
        public EpubMessageOptions() : base("epub")
        {
        }

        [JsonProperty("start")]
        public int Start { get; set; }

        [JsonProperty("length")]
        public int Length { get; set; }

        #region equals override

        protected bool Equals(EpubMessageOptions other)
        {
            return base.Equals(other) && Start == other.Start && Length == other.Length;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((EpubMessageOptions)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Extends the base hash with Start and Length using the same 397 scheme, matching
                // Equals, which also adds these two fields.
                return (((base.GetHashCode() * 397) ^ Start) * 397) ^ Length;
            }
        }

        #endregion
    }

    public class PdfMessageOptions : MessageOptions
    {
        public PdfMessageOptions() : base("pdf")
        {
        }

        [JsonProperty("rect")]
        public Models.Portable.Geometry.RectangleF Rect { get; set; }

        #region equals overrides

        protected bool Equals(PdfMessageOptions other)
        {
            // Adds the rectangle to the base comparison through the rectangle's own Equals.
            return base.Equals(other) && Rect.Equals(other.Rect);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((PdfMessageOptions)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (base.GetHashCode() * 397) ^ Rect.GetHashCode();
            }
        }

        #endregion
    }

    public class MessageOptionsValueConverter : Newtonsoft.Json.Converters.CustomCreationConverter<IMessageOptions>
    {
        /// <summary>
        /// The one-argument factory cannot see the payload, so it refuses; ReadJson below calls the
        /// two-argument overload instead.
        /// </summary>
        public override IMessageOptions Create(Type objectType)
        {
            throw new NotSupportedException();
        }

        public IMessageOptions Create(Type objectType, JObject jObject)
        {
            // Reads the type property as a string; a missing property gives null, which falls to
            // the default branch.
            switch ((string)jObject.Property("type"))
            {
                case "epub":
                    return new EpubMessageOptions();
                case "pdf":
                    return new PdfMessageOptions();
                // The html tag, any unknown tag and a missing tag all produce HtmlMessageOptions.
                case "html":
                default:
                    return new HtmlMessageOptions();
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null leaves Options null instead of creating an empty options object.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Loading the whole object first lets the type field be inspected before any property
            // is read; a fresh reader over it then replays the same tokens for Populate.
            var jObject = JObject.Load(reader);
            var subReader = jObject.CreateReader();

            var target = Create(objectType, jObject);

            // populate the object properties
            serializer.Populate(subReader, target);

            return target;
        }
    }

    public class ChannelMessage : ObbetroEntity
    {

        [JsonProperty("parent")]
        public string Parent { get; set; }

        [JsonProperty("uri")]
        public string Uri { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("user")]
        public string CreatedBy { get; set; }

        [JsonProperty("channel")]
        public string Channel { get; set; }

        /// <summary>
        /// Server and client timestamps are nullable, so absent or null values stay null.
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("clientCreatedAt")]
        public DateTime? LocalCreatedAt { get; set; }

        [JsonProperty("clientUpdatedAt")]
        public DateTime? LocalUpdatedAt { get; set; }

        [JsonProperty("updatedAt")]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Routes this property through the type-sniffing converter, so the concrete options class
        /// follows the JSON type field.
        /// </summary>
        [JsonProperty("options")]
        [JsonConverter(typeof(MessageOptionsValueConverter))]
        public IMessageOptions Options { get; set; }

        [JsonProperty("deletedAt")]
        public DateTime? DeletedAt { get; set; }
    }
}
