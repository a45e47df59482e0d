using Clients.Ixtano.Interfaces;

namespace Clients.Ixtano.Models
{
    /// <summary>
    /// Настройки подключения к сервисам меню и организаций
    /// </summary>
    public class IxtanoConfig : IIxtanoConfig
    {
        /// <summary>
        /// Токен сервиса меню
        /// </summary>
        public string MenuToken { get; set; } = string.Empty;

        /// <summary>
        /// Адрес сервиса меню
        /// </summary>
        public string MenuUrl { get; set; } = string.Empty;

        /// <summary>
        /// Токен сервиса организаций
        /// </summary>
        public string OrganizationToken { get; set; } = string.Empty;

        /// <summary>
        /// Адрес сервиса организаций
        /// </summary>
        public string OrganizationUrl { get; set; } = string.Empty;

        /// <summary>
        /// ID терминала, он же ID организации терминала
        /// </summary>
        public string TerminalId { get; set; } = string.Empty;
    }
}
