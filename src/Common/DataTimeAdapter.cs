/*
 * Implements the shared IDataTime and IJsonSerializer interfaces over the system clock and an
 * injected JavaScriptSerializer; each member only forwards.
 */
using System;
using System.Web.Script.Serialization;
using Renrilix.Partners.Common;

namespace Renrilix.Partners.Api.Common
{
    public class DataTimeAdapter : IDataTime
    {
        /// <summary>
        /// Reads the clock anew on every access, so two reads can differ.
        /// </summary>
        public DateTime UtcNow => DateTime.UtcNow;
    }

    public class JsonSerializer : IJsonSerializer
    {
        private readonly JavaScriptSerializer _serializer;

        public JsonSerializer(JavaScriptSerializer serializer)
        {
            _serializer = serializer;
        }

        public string Serialize(object value) => _serializer.Serialize(value);

        public T Deserialize<T>(string json) => _serializer.Deserialize<T>(json);
    }
}
