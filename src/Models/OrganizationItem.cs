using System;

namespace Clients.Ixtano.Models
{
    /// <summary>
    /// Организация в ответе сервиса организаций
    /// </summary>
    public class OrganizationItem
    {
        /// <summary>
        /// ID организации
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Название организации
        /// </summary>
        public string Name { get; set; } = string.Empty;
    }
}
