/*
 * Reads the product menu and marked-product lists from the menu service and posts fiscal-cheque
 * webhooks to it, all through the logging RestClient extensions. GetMenuItems turns every failure
 * into an empty sequence. Both GetProduct overloads filter its result, so each product lookup
 * downloads the whole menu again. GetMarkedProducts, unlike the others, lets failures escape as
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Clients.Ixtano.Base;
using Clients.Ixtano.Extensions;
using Clients.Ixtano.Interfaces;
using Clients.Ixtano.Models;
using LazyCache;
using Newtonsoft.Json;
using RestSharp;
using Serilog;

namespace Clients.Ixtano.Clients
{
    public class MenuItemsClient : BaseClient, IMenuItemsClient
    {
        /// <summary>
        /// The menu token and URL from the config are handed to the base class; the optional cache
        /// is passed on as well, but no method in this class reads it.
        /// </summary>
        public MenuItemsClient(IxtanoConfig ixtanoConfig, ILogger logger, IAppCache? appCache = null) 
            : base(ixtanoConfig.MenuToken, ixtanoConfig.MenuUrl, logger, appCache) { }
        
        
        /// <summary>Получить товары через ixtano.</summary>
        public IEnumerable<ProductDto> GetMenuItems()
        {
            try
            {
                var request = new RestRequest("/api/v2/products")
                {
                    Timeout = (int) TimeSpan.FromSeconds(30).TotalMilliseconds
                };
                // This call is not retried or cached; each call hits the service.
                var response = RestClient.Execute<ProductsData>(request, Logger);

                // When no data was obtained an exception is raised and caught below, so this case
                // also ends as an empty sequence with a warning logged.
                var productsData = response?.Data;
                if (productsData == null)
                {
                    throw new HttpRequestException(response!.Content);
                }
                // A body that parses but reports Success false is returned as an empty menu
                // without any log entry.
                if (!productsData.Success)
                {
                    return Enumerable.Empty<ProductDto>();
                }
                if (response.IsSuccessful)
                {
                    // The HashSet drops duplicate products according to ProductDto's equality, and
                    // it is built eagerly, so callers filter an in-memory copy.
                    return new HashSet<ProductDto>(productsData.Products.Select(item => new ProductDto(item)));
                }
                
                throw new HttpRequestException(response?.Content);
            }
            catch (Exception e)
            {
                Logger?.Information(
                    "[Warning] При попытке получить меню из службы Ixtano, произошел сбой: {ErrorMessage}", e.Message);
                return Enumerable.Empty<ProductDto>();
            }
        }

        /// <summary>Получить информацию о продукте по его Id</summary>
        /// <param name="productId">Id продукта</param>
        public ProductDto GetProduct(Guid productId)
        {
            // Returns the default value both when the product is absent and when the menu fetch
            // failed, because either way nothing matches.
            return GetMenuItems().FirstOrDefault(item => item.Id == productId);
        }

        public IEnumerable<ProductDto> GetProduct(List<Guid> productIds)
        {
            // The menu is fetched at call time, but Where is deferred: the id list is read during
            // enumeration, so changes made to it before then affect the result, and each product
            // costs a linear scan of the list.
            return GetMenuItems().Where(item => productIds.Contains(item.Id));
        }

        public bool SaveFiscalCheque(WebhookData webhookData)
        {
            try
            {
                var request = new RestRequest("/api/v1/orders/fiscal/webhook", Method.Post)
                    .AddStringBody(JsonConvert.SerializeObject(webhookData), "application/json");

                request.Timeout = (int) TimeSpan.FromSeconds(10).TotalMilliseconds;
                request.RequestFormat = DataFormat.Json;
                // The extension already turns transport exceptions into an unsuccessful result, so
                // the catch below handles failures raised before sending, such as in
                // serialization.
                var result = RestClient.Execute(request, Logger);
                
                return result.IsSuccessful;
            }
            catch (Exception e)
            {
                Logger?.Information(e, "[Error] При попытке отправки запроса на сохранение фискального чека произошла ошибка: {ErrorMessage}", e.Message);
                return false;
            }
        }

        public IEnumerable<MarkedProductData> GetMarkedProducts(string url)
        {
            var request  = new RestRequest(url, Method.Get);
            var response = RestClient.Execute<ResponseMenuServiceData<ICollection<MarkedProductData>>>(request, Logger);
            if (response.IsSuccessful)
            {
                return response.Data.Data;
            }
            throw new HttpRequestException(response.Content);
        }
    }
}
