using Newtonsoft.Json;

namespace Clients.Ixtano.Models
{
    /// <summary>
    /// Запрос аутентификации websocket
    /// </summary>
    public class Request
    {
        /// <summary>
        /// Название канала
        /// </summary>
        [JsonProperty("channel_name")]
        public string ChanelName { get; set; } = string.Empty;

        /// <summary>
        /// ID сокета
        /// </summary>
        [JsonProperty("socket_id")]
        public string SocketId { get; set; } = string.Empty;
    }
}
