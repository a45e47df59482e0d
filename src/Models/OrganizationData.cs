using System.Collections.Generic;

namespace Clients.Ixtano.Models
{
    /// <summary>
    /// Ответ сервиса организаций со списком организаций
    /// </summary>
    public class OrganizationData
    {
        /// <summary>
        /// Успешность запроса
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Организации
        /// </summary>
        public List<OrganizationItem> Organizations { get; set; } = new List<OrganizationItem>();
    }
}
