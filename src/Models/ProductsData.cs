using System.Collections.Generic;

namespace Clients.Ixtano.Models
{
    /// <summary>
    /// Ответ сервиса меню со списком товаров
    /// </summary>
    public class ProductsData
    {
        /// <summary>
        /// Успешность запроса
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Товары
        /// </summary>
        public List<ProductItem> Products { get; set; } = new List<ProductItem>();
    }
}
