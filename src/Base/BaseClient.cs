/*
 * Builds one RestClient for derived API clients, with a 90-second timeout, at most two redirects,
 * Newtonsoft JSON and a Bearer authenticator. It also provides a memory cache that derived clients
 * pass into their requests.
 */
using LazyCache;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;
using System;
using System.Net;

namespace Clients.Ixtano.Base
{
    /// <summary>
    /// Базовый клиент
    /// </summary>
    public abstract class BaseClient
    {
        /// <summary>
        /// Клиент RestSharp
        /// </summary>
        public RestClient RestClient { get; set; }

        /// <summary>
        /// Кэш памяти
        /// </summary>
        public IAppCache AppCache { get; }

        /// <summary>
        /// Расширенный лог
        /// </summary>
        public ILogger Logger { get; }
         
        protected BaseClient(string token, string url, ILogger logger = null, IAppCache appCache = null)
        {
            // This is assigned before the authenticator is created below, which receives this
            // logger. If it were assigned later, the authenticator would get null.
            Logger = logger;

            // This static setting is process-wide, so it affects every connection in the
            // application, not only this client.
            ServicePointManager.UseNagleAlgorithm = false;
            RestClientOptions options = new RestClientOptions()
            {
                BaseUrl = new Uri(url),
                MaxTimeout = (int)TimeSpan.FromSeconds(90).TotalMilliseconds,
                FollowRedirects = true,
                MaxRedirects = 2,
                ThrowOnDeserializationError = false,
                Expect100Continue = true
            };

            RestClient = new RestClient(options)
            {
                Authenticator = new Authenticator(token, Logger)
            };

            RestClient.UseNewtonsoftJson();
            // When no cache is injected, each instance creates its own CachingService.
            AppCache = appCache ?? new CachingService();
        }
    }
}
