using System;

namespace Clients.Ixtano.Models
{
    /// <summary>
    /// Маркированный товар
    /// </summary>
    public class MarkedProductData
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
