/*
 * Describes a downloadable bundle and its download status for Newtonsoft JSON. The available field
 * carries snake_case strings such as available_offline, and AvailableStateEnumConverter maps these
 * to and from BundleAvailableStatus through one lookup table filled in its constructor. Reading
 * and writing both scan that table.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DalraRex
{
  internal class AvailableStateEnumConverter : JsonConverter
  {
    /// <summary>
    /// Maps each wire string to one enum value; each value appears only once, so the reverse scan
    /// in WriteJson finds a single key.
    /// </summary>
    private System.Collections.Generic.IDictionary<string, BundleAvailableStatus> _known =
      new System.Collections.Generic.Dictionary<string, BundleAvailableStatus>();

    public AvailableStateEnumConverter()
    {
      _known.Add("available_offline", BundleAvailableStatus.AvailableOffline);
      _known.Add("available_online", BundleAvailableStatus.AvailableOnline);
      _known.Add("not_available", BundleAvailableStatus.NotAvailable);
      _known.Add("available", BundleAvailableStatus.Available);
      _known.Add("unavailable", BundleAvailableStatus.Unavailable);
      _known.Add("unknown", BundleAvailableStatus.Unknown);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      var status = (BundleAvailableStatus)value;
      foreach (var kvp in _known)
      {
        if (status == kvp.Value)
        {
          writer.WriteValue(kvp.Key);
          return;
        }
      }
    }

    public override object ReadJson(JsonReader reader, System.Type objectType,
                                    object existingValue, JsonSerializer serializer)
    {
      // A JSON null gives a null string, which matches no key and so ends in the exception below.
      var value = (string)reader.Value;
      foreach (var kvp in _known)
      {
        // The match ignores case under the current culture, so AVAILABLE and available both give
        // BundleAvailableStatus.Available.
        if (string.Equals(value, kvp.Key, System.StringComparison.CurrentCultureIgnoreCase))
          return kvp.Value;
      }

      // Any string outside the six known keys stops deserialization with this exception.
      throw new System.InvalidOperationException();
    }

    /// <summary>
    /// When the converter is applied through the JsonConverter attribute, as it is below,
    /// Newtonsoft uses it for that property without consulting CanConvert.
    /// </summary>
    public override bool CanConvert(System.Type obj)
    {
      return obj == typeof(string);
    }
  }

  public class BundleDownloadStatus
  {
    [JsonProperty("available")]
    [JsonConverter(typeof(AvailableStateEnumConverter))]
    public BundleAvailableStatus Available { get; set; }

    /// <summary>
    /// Progress is an int as sent; the byte counts are long, so sizes above int.MaxValue bytes
    /// still fit.
    /// </summary>
    [JsonProperty("download_progress")]
    public int Progress { get; set; }

    [JsonProperty("total_bytes")]
    public long TotalBytes { get; set; }

    [JsonProperty("received_bytes")]
    public long ReceivedBytes { get; set; }
  }

  public class Bundle : ObbetroEntity
  {
    [JsonProperty("owner")]
    public Account Owner { get; set; }

    [JsonProperty("version")]
    [JsonConverter(typeof(Newtonsoft.Json.Converters.VersionConverter))]
    public System.Version Version { get; set; }

    [JsonProperty("resourceId")]
    public string ResourceId { get; set; }

    [JsonProperty("catalog")]
    public Catalog Catalog { get; set; }

    [JsonProperty("serviceSignature")]
    public string ServiceSignature { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("error")]
    public string Error { get; set; }

    [JsonProperty("download_status")]
    public BundleDownloadStatus DownloadStatus { get; set; }
  }
}
