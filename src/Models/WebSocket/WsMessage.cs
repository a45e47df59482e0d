using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Clients.Ixtano.Models.WebSocket
{
    /// <summary>
    /// Сообщение web-socket
    /// </summary>
    public class WsMessage
    {
        /// <summary>
        /// Название события
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public EventType Event { get; set; }

        /// <summary>
        /// Данные события
        /// </summary>
        public object? Data { get; set; }
    }
}
