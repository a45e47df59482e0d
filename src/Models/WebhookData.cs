using System;
using Clients.Ixtano.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Clients.Ixtano.Models
{
    /// <summary>
    /// Данные веб-хука фискального чека
    /// </summary>
    public class WebhookData
    {
        /// <summary>
        /// ID заказа
        /// </summary>
        [JsonProperty("order_id")]
        public Guid OrderId { get; set; }

        /// <summary>
        /// Статус фискализации
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public WebhookStatus Status { get; set; }
    }
}
