using System.Text.Encodings.Web;
using System.Text.Json;

namespace GALREVAN.SWarehouse.Entities
{
    /// <summary>
    /// JSON text of the object members that entities store as text columns
    /// (MetadataContentObjs -> MetadataContent, LabelsObjs -> LabelsJson, ACLObject -> ACL).
    /// Non-ASCII text (Vietnamese) is written as is, so that text searches on the column still match it.
    /// </summary>
    internal static class EntityJson
    {
        private static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private static readonly JsonSerializerOptions ReadOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };

        public static string? Write<T>(T? value) where T : class
        {
            return value == null ? null : JsonSerializer.Serialize(value, WriteOptions);
        }

        /// <summary>
        /// Reads the stored text; empty or non-JSON text gives null (the text itself is kept by the caller).
        /// </summary>
        public static T? Read<T>(string? text) where T : class
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            try
            {
                return JsonSerializer.Deserialize<T>(text, ReadOptions);
            }
            catch (JsonException)
            {
                return null;
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// An object member that its entity stores as JSON text: the text is written from the object while it is loaded,
    /// and the object read from the text when first asked for.
    /// </summary>
    internal class JsonText<T> where T : class
    {
        private T? value;
        private string? text;

        public string? Text
        {
            get => value != null ? EntityJson.Write(value) : text;
            set { text = value; this.value = null; }
        }

        public T? Value
        {
            get => value ??= EntityJson.Read<T>(text);
            set { this.value = value; text = null; }
        }
    }
}
