/*
 * Webhook status, serialized through EnumMember as "success" or "error", with numeric values 0 and
 * 1.
 */
using System.Runtime.Serialization;

namespace Clients.Ixtano.Enums
{
    public enum WebhookStatus : int
    {
        /// <summary>
        /// Success
        /// </summary>
        [EnumMember(Value = "success")]
        success = 0,

        /// <summary>
        /// Error
        /// </summary>
        [EnumMember(Value = "error")]
        error = 1,
    }
}
