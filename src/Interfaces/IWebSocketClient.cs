using Clients.Ixtano.Models;
using System.Reactive.Subjects;

namespace Clients.Ixtano.Interfaces
{
    /// <summary>
    /// Клиент для подключения к WebSocket сервера
    /// </summary>
    public interface IWebSocketClient
    {
        /// <summary>
        /// Получить изменения настроек организации
        /// </summary>
        ISubject<OrganizationDto> GetChangeOrganizationSetting();

        /// <summary>
        /// Подключиться к WebSocket
        /// </summary>
        void Start();
    }
}
