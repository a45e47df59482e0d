using Newtonsoft.Json;

namespace Clients.Ixtano.Models.WebSocket
{
    /// <summary>
    /// Данные события подключения
    /// </summary>
    public class WsConnectData
    {
        /// <summary>
        /// ID сокета
        /// </summary>
        [JsonProperty("socket_id")]
        public string SocketId { get; set; } = string.Empty;
    }
}
