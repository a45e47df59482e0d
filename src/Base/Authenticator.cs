/*
 * Adds a Bearer token header to RestSharp requests. The method finishes synchronously with a
 * completed ValueTask on every path and does nothing when the client or the request is null.
 */
using RestSharp;
using RestSharp.Authenticators;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Clients.Ixtano.Base
{
    public class Authenticator : IAuthenticator
    {
        /// <summary>
        /// Токен для авторизации BEARER
        /// </summary>
        private readonly string _token;

        /// <summary>
        /// Optional. It may be null, so it is only used through the null-conditional operator.
        /// </summary>
        private readonly ILogger _logger;

        public Authenticator(string token, ILogger logger)
        {
            _token = token;
            _logger = logger;
        }

        /// <summary>
        /// Аутентификация
        /// </summary>
        /// <param name="client">Клиент RestSharp</param>
        /// <param name="request">Запрос</param>
        public ValueTask Authenticate(RestClient client, RestRequest request)
        {
            if (client == null)
                return new ValueTask();

            if (request == null)
                return new ValueTask();

            // An exception while adding the header is logged and swallowed, so the request
            // proceeds without the header.
            try
            {
                request.AddHeader("Authorization", "Bearer " + _token);
                return new ValueTask();
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "Ошибка авторизации: {ErrorMessage}", ex.Message);
                return new ValueTask();
            }
        }
    }
}
