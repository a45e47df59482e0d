namespace Clients.Ixtano.Models.WebSocket
{
    /// <summary>
    /// Данные события подключения к каналу
    /// </summary>
    public class WsSubscribeData
    {
        /// <summary>
        /// Название канала
        /// </summary>
        public string Channel { get; set; } = string.Empty;

        /// <summary>
        /// Подпись канала
        /// </summary>
        public string? Auth { get; set; }
    }
}
