using Clients.Ixtano.Models;
using System.Collections.Generic;

namespace Clients.Ixtano.Interfaces
{
    /// <summary>
    /// Returned collections and strings are empty on failure rather than null.
    /// </summary>
    public interface IOrganizationClient
    {
        /// <summary>
        /// Получить данные об организации
        /// </summary>
        OrganizationDto GetOrganization();

        /// <summary>
        /// Получить данные об организации
        /// </summary>
        OrganizationDto GetOrganization(string organizationId);

        /// <summary>
        /// Получить список организаций/терминалов
        /// </summary>
        IEnumerable<OrganizationDto> GetOrganizations();

        /// <summary>
        /// Получить адрес WebSocket
        /// </summary>
        string GetWebSocketAddress();

        /// <summary>
        /// Аутентификация websocket
        /// </summary>
        string GetWebSocketAuth(string sessionId, string chanelName);

        /// <summary>
        /// Получить QR-код, который для формирования чека
        /// </summary>
        string GetQrCodeValue();
    }
}
