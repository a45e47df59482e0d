/*
 * Wraps the organization endpoints of a REST service on the base client's authenticated
 * RestClient. The organization list and the settings go through CachedExecute with fixed keys and
 * lifetimes of one day and ten minutes. The WebSocket address and authentication use plain
 * Execute. The GetOrganization overloads filter the organization list.
 */
using Clients.Ixtano.Base;
using Clients.Ixtano.Extensions;
using Clients.Ixtano.Interfaces;
using Clients.Ixtano.Models;
using Clients.Ixtano.Models.WebSocket;
using LazyCache;
using RestSharp;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Clients.Ixtano.Clients
{
    /// <summary>
    /// Клиент организации сервиса Ixtano
    /// </summary>
    public class OrganizationClient : BaseClient, IOrganizationClient
    {
        /// <summary>
        /// ID организации
        /// </summary>
        private readonly string _organizationId;

        /// <summary>
        /// Ключ для кеша
        /// </summary>
        private readonly string _cacheKey;

        /// <summary>
        /// Конструктор
        /// </summary>
        public OrganizationClient(IxtanoConfig ixtanoConfig, ILogger logger, IAppCache appCache) : base(ixtanoConfig.OrganizationToken, ixtanoConfig.OrganizationUrl, logger, appCache)
        {
            // The configured terminal id becomes the default id used by the parameterless
            // GetOrganization.
            _organizationId = ixtanoConfig.TerminalId;
            // The key is fixed, so all instances sharing one IAppCache pass the same key for the
            // list.
            _cacheKey = "IxtanoOrganization";
        }

        /// <summary>
        /// Получить список организаций/терминалов
        /// </summary>
        public IEnumerable<OrganizationDto> GetOrganizations()
        {
            try
            {
                var request = new RestRequest("/api/v1/organizations")
                {
                    Timeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds
                };
                var response = RestClient.CachedExecute<OrganizationData>(request, null, AppCache, _cacheKey, TimeSpan.FromDays(1));
                if (!response.IsSuccessful)
                {
                    // This is thrown only to reach the catch below, which logs the response body
                    // and returns an empty list.
                    throw new HttpRequestException(response.Content);
                }

                var result = response?.Data;
                // Select is deferred, so each OrganizationDto is built when the caller enumerates,
                // outside this try. A null Data throws here and lands in the catch.
                return result.Success ? result.Organizations.Select(item => new OrganizationDto(item)) : Enumerable.Empty<OrganizationDto>();
            }
            catch (Exception ex)
            {
                Logger?.Information("[Warning] При попытке получить данные организации из службы Ixtano, произошел сбой: {ErrorMessage}", ex.Message);
                return Enumerable.Empty<OrganizationDto>();
            }
        }

        /// <summary>
        /// Получить адрес WebSocket
        /// </summary>
        public string GetWebSocketAddress()
        {
            var request = new RestRequest("/api/v1/ws/url")
            {
                Timeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds
            };
            var response = RestClient.Execute<Response>(request, Logger);

            if (!response.IsSuccessful)
            {
                return string.Empty;
            }

            return !response.Data.Success ? string.Empty : response.Data.Data.Value.Replace("http:", "wss:");
        }

        /// <summary>
        /// Аутентификация websocket
        /// </summary>
        public string GetWebSocketAuth(string sessionId, string chanelName)
        {
            // Sends the socket id and channel name as JSON. It returns the Value unchanged, or an
            // empty string when the response fails or its Success flag is false.
            var request = new RestRequest("/api/v1/ws/auth", Method.Post)
            {
                Timeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds,
                RequestFormat = DataFormat.Json
            }
            .AddJsonBody(new Request() { ChanelName = chanelName, SocketId = sessionId }, "application/json");

            var response = RestClient.Execute<Response>(request, Logger);
            if (!response.IsSuccessful)
            {
                return string.Empty;
            }

            return !response.Data.Success ? string.Empty : response.Data.Data.Value;
        }

        /// <summary>
        /// Получить QR-код, который для формирования чека
        /// </summary>
        public string GetQrCodeValue()
        {
            try
            {
                var request = new RestRequest("/api/v1/settings")
                {
                    Timeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds
                };
                var response = RestClient.CachedExecute<SettingData>(request, Logger, AppCache, "ixtano_settings", TimeSpan.FromMinutes(10));
                // Takes the first setting whose name contains "QR_URL_CHEQUE" anywhere. A missing
                // setting, null data or a failed response all yield an empty string.
                return response.IsSuccessful ? response.Data?.Settings?.FirstOrDefault(q => q.Name.Contains("QR_URL_CHEQUE"))?.Value ?? string.Empty : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Получить данные об организации
        /// </summary>
        public OrganizationDto GetOrganization(string organizationId)
        {
            var organizations = GetOrganizations();
            // Matching is by substring: "12" matches the first organization, in list order, whose
            // id text contains "12". No match gives null, and a null argument makes
            // string.Contains throw.
            return organizations.FirstOrDefault(item => item.Id.ToString().Contains(organizationId));
        }

        /// <summary>
        /// Получить данные об организации
        /// </summary>
        public OrganizationDto GetOrganization() 
        { 
            return GetOrganization(_organizationId); 
        }
    }
}
