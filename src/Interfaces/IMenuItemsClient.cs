using Clients.Ixtano.Models;
using System;
using System.Collections.Generic;

namespace Clients.Ixtano.Interfaces
{
    /// <summary>
    /// Интерфейс меню (товаров)
    /// </summary>
    public interface IMenuItemsClient
    {
        /// <summary>
        /// Получить все товары/Номенклатуры
        /// </summary>
        IEnumerable<ProductDto> GetMenuItems();

        /// <summary>
        /// Получить товар/позицию меню
        /// </summary>
        /// <param name="productId">ID товара/позиции меню</param>
        ProductDto GetProduct(Guid productId);

        /// <summary>
        /// Получить список товаров
        /// </summary>
        /// <param name="productIds">ID товаров/позиций меню</param>
        IEnumerable<ProductDto> GetProduct(List<Guid> productIds);

        /// <summary>
        /// Сохранить веб-хук данных
        /// </summary>
        bool SaveFiscalCheque(WebhookData webhookData);

        /// <summary>
        /// Достать список маркированного товара
        /// </summary>
        /// <param name="url">Адрес организации</param>
        IEnumerable<MarkedProductData> GetMarkedProducts(string url);
    }
}
