using System;

namespace Clients.Ixtano.Models
{
    /// <summary>
    /// Товар в ответе сервиса меню
    /// </summary>
    public class ProductItem
    {
        /// <summary>
        /// ID товара
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Название товара
        /// </summary>
        public string Name { get; set; } = string.Empty;
    }
}
