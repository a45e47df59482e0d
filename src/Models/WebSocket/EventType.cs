using System.Runtime.Serialization;

namespace Clients.Ixtano.Models.WebSocket
{
    /// <summary>
    /// Названия событий в web-socket
    /// </summary>
    public enum EventType : int
    {
        /// <summary>
        /// Событие подключения к каналу
        /// </summary>
        [EnumMember(Value = "pusher:subscribe")]
        Subscribe = 0,

        /// <summary>
        /// Событие подтверждения подключения
        /// </summary>
        [EnumMember(Value = "pusher_internal:subscription_succeeded")]
        IsSubscribe = 1,

        /// <summary>
        /// Событие ошибки на websocket, не удалось подключиться
        /// </summary>
        [EnumMember(Value = "pusher:error")]
        Error = 2,

        /// <summary>
        /// Событие перед авторизацией
        /// </summary>
        [EnumMember(Value = "pusher:connection_established")]
        Connection = 3,

        /// <summary>
        /// Событие обновления параметров
        /// </summary>
        [EnumMember(Value = "App\\Events\\OrganizationFiscalsUpdated")]
        Update = 4,
    }
}
