/*
 * Wraps RestSharp calls in three layers. Execute times a request, turns exceptions into a response
 * carrying ErrorException and ErrorMessage, and logs the outcome from its finally block.
 * SafeExecute repeats Execute under a Polly fixed-delay retry policy. CachedExecute stores the
 * response in LazyCache under a key derived from the request. Because Execute catches every
 * exception from the HTTP call, the retry and cache layers decide on the returned response alone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using LazyCache;
using Polly;
using RestSharp;
using Serilog;

namespace Clients.Ixtano.Extensions
{
    public static class RestClientExtensions
    {
        /// <summary>
        /// Logs by outcome: a null response gets only method and path, a TaskCanceledException is
        /// logged as a timeout, and other failures and successes include request and response
        /// snapshots. Duplicate parameter names make ToDictionary throw, which lands in the catch
        /// and leaves only a short failure message instead of reaching the caller.
        /// </summary>
        private static void ExecuteToLog(RestClient client, RestRequest request, RestResponse? response, ILogger? logger, Stopwatch stopwatch)
        {
            try
            {
                // With no body parameter, FirstOrDefault yields a default pair, so Body is null.
                var requestInfo = new
                {
                    Resource = request.Resource, 
                    Parameters = request.Parameters?.Where(i => i.Type == ParameterType.GetOrPost)
                        .ToDictionary(item => item.Name, item => item.Value),
                    Segments = request.Parameters?.Where(i => i.Type == ParameterType.HttpHeader)
                        .ToDictionary(item => item.Name, item => item.Value),
                    Body = request.Parameters?.Where(i => i.Type == ParameterType.RequestBody)
                        .ToDictionary(item => item.Name, item => item.Value).FirstOrDefault().Value
                };

                var resultResponse = new
                {
                    Elapsed = stopwatch.Elapsed, 
                    Status = response?.StatusCode,
                    Content = response?.Content,
                    Error = response?.ErrorMessage,
                    Uri = response?.ResponseUri
                };
            
                if (response == null)
                {
                    logger?.Information("[Error] {Method} {AbsolutePath} failed.", request.Method, client.BuildUri(request).AbsolutePath);
                    return;
                }

                if (response.ErrorException != null || !response.IsSuccessful)
                {
                    // The exact type is compared, so exceptions derived from TaskCanceledException
                    // fall through to the general failure branch.
                    if (response.ErrorException?.GetType() == typeof(TaskCanceledException))
                    {
                        logger?.Information(response.ErrorException, "[Error] {Method} {AbsolutePath} failed: Response timed out.", request.Method, client.BuildUri(request).AbsolutePath);
                    }
                    else
                    {
                        logger?.Information(response.ErrorException, "[Error] {Method} {AbsolutePath} failed.\n{@Request}\n{@Response}", request.Method, client.BuildUri(request).AbsolutePath, requestInfo, resultResponse);
                    }
                }
                else
                {
                    logger?.Information(response.ErrorException, "{Method} {AbsolutePath}\n{@Request}\n{@Response}", request.Method, client.BuildUri(request).AbsolutePath, requestInfo, resultResponse);
                }
            }
            catch (Exception e)
            {
                logger?.Information(e, "[Error] execute request is failed: " + e.Message);
            }
        }
        
        /// <summary>
        /// Argument checks throw before timing starts; after that, any exception becomes a response
        /// whose StatusCode stays at its default of 0, which SafeExecute treats as retryable.
        /// </summary>
        public static RestResponse<T> Execute<T>(this RestClient client, RestRequest request, ILogger? logger)
        {
            if (client == null) throw new ArgumentNullException(nameof(client));
            if (request == null) throw new ArgumentNullException(nameof(request));

            RestResponse<T>? response = null;
            var stopwatch = Stopwatch.StartNew();
            try
            {
                // The assignment inside return lets the finally block log the same response that
                // is returned.
                return response = client.Execute<T>(request);
            }
            catch (Exception e)
            {
                return response = new RestResponse<T>
                {
                    ErrorException = e,
                    ErrorMessage = e.Message,
                };
            }
            finally
            {
                stopwatch.Stop();
                ExecuteToLog(client, request, response, logger, stopwatch);
            }
        }
        
        public static RestResponse Execute(this RestClient client, RestRequest request, ILogger? logger)
        {
            if (client == null) throw new ArgumentNullException(nameof(client));
            if (request == null) throw new ArgumentNullException(nameof(request));

            RestResponse? response = null;
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return response = client.Execute(request);
            }
            catch (Exception e)
            {
                return response = new RestResponse
                {
                    ErrorException = e,
                    ErrorMessage = e.Message,
                };
            }
            finally
            {
                stopwatch.Stop();
                ExecuteToLog(client, request, response, logger, stopwatch);
            }
        }

        /// <summary>
        /// Retries when no status code was received or ErrorException is set, waiting sleepSeconds
        /// between attempts. With the defaults 5 and 1 there are up to six calls and about five
        /// seconds of blocking sleep; after the last attempt, the final failed response is returned
        /// rather than thrown.
        /// </summary>
        public static RestResponse<T> SafeExecute<T>(this RestClient client, RestRequest request, ILogger? logger, int retryCount = 5, int sleepSeconds = 1) where T : class
        {
            if (client == null) throw new ArgumentNullException(nameof(client));
            
            return Policy
                .HandleResult<RestResponse<T>>(item => item.StatusCode == default)
                .OrResult(item => item.ErrorException != null)
                .WaitAndRetry(retryCount,
                    _ => TimeSpan.FromSeconds(sleepSeconds),
                    (restResponse, timeSpan, retryNumber, context) =>
                    {
                        logger?.Information(
                            "Request failed. HttpStatusCode={StatusCode}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}. Uri={ResponseUri}; RequestResponse={Content}",
                            restResponse.Result.StatusCode, timeSpan, retryNumber, restResponse.Result.ResponseUri, restResponse.Result.Content);
                    }).Execute(() => client.Execute<T>(request, logger));
        }
        
        public static RestResponse SafeExecute(this RestClient client, RestRequest request, ILogger? logger, int retryCount = 5, int sleepSeconds = 1)
        {
            if (client == null) throw new ArgumentNullException(nameof(client));
            
            // Unlike the generic overload, this one retries only on a missing status code, not on
            // a set ErrorException.
            return Policy
                .HandleResult<RestResponse>(item => item.StatusCode == default)
                .WaitAndRetry(retryCount,
                    _ => TimeSpan.FromSeconds(sleepSeconds),
                    (restResponse, timeSpan, retryNumber, context) =>
                    {
                        logger?.Information(
                            "Request failed. HttpStatusCode={StatusCode}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}. Uri={ResponseUri}; RequestResponse={Content}",
                            restResponse.Result.StatusCode, timeSpan, retryNumber, restResponse.Result.ResponseUri, restResponse.Result.Content);
                    }).Execute(() => client.Execute(request, logger));
        }

        public static RestResponse<T> CachedExecute<T>(this RestClient client, RestRequest request, ILogger? logger, IAppCache appCache, string? key = default, TimeSpan? expires = default) where T : class
        {
            if (client == null) throw new ArgumentNullException(nameof(client));

            // Without a key, the key is the resource plus the sum of the parameter values' hash
            // codes: resource /items with hashes 3 and 4 gives /items-7. Parameter names are
            // ignored, and different values can produce the same sum. String hash codes also vary
            // between .NET processes.
            var keyValue = key ?? String.Format("{0}-{1}",  request.Resource,  request.Parameters?.Sum(parameter => (long) (parameter?.Value?.GetHashCode() ?? 0)));
            
            RestResponse<T>? result = null;
            // Without expires, the cache's default policy applies; otherwise the entry expires
            // absolutely at now plus expires. A null logger uses RestSharp's own Execute, which
            // skips timing and logging.
            if (expires == null)
                result = appCache.GetOrAdd(keyValue, () => logger != null ? client.Execute<T>(request, logger) : client.Execute<T>(request));
            else
                result = appCache.GetOrAdd(keyValue, () => logger != null ? client.Execute<T>(request, logger) : client.Execute<T>(request), DateTimeOffset.Now.AddSeconds(expires.Value.TotalSeconds));

            // Failed responses are still returned but are removed, so the next call repeats the
            // request instead of reusing the failure.
            if (!result.IsSuccessful)
                appCache.Remove(keyValue);

            return result;
        }
    }
}
