using System;

namespace Clients.Ixtano.Models
{
    /// <summary>
    /// Организация/терминал
    /// </summary>
    public class OrganizationDto
    {
        public OrganizationDto(OrganizationItem item)
        {
            Id = item.Id;
            Name = item.Name;
        }

        /// <summary>
        /// ID организации
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Название организации
        /// </summary>
        public string Name { get; }
    }
}
