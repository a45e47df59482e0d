/*
 * ClosedPortClient reserves a free port and then closes it, so every connection is refused and no
 * HTTP status comes back. CountedRequest counts each attempt through OnBeforeRequest, which lets
 * the tests see how many sends the retry and cache rules produce.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Clients.Ixtano.Extensions;
using LazyCache;
using RestSharp;
using Xunit;

namespace Clients.Ixtano.Tests
{
    /// <summary>
    /// Retry and cache rules of RestClientExtensions, against a closed port that gives no status.
    /// </summary>
    public class RestClientExtensionsTests
    {
        private static RestClient ClosedPortClient()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener leaves nothing on the port, so connections fail instead of
            // hanging.
            listener.Stop();
            return new RestClient($"http://127.0.0.1:{port}");
        }

        private static RestRequest CountedRequest(Action count)
        {
            return new RestRequest("/api/v1/organizations")
            {
                OnBeforeRequest = _ =>
                {
                    count();
                    return ValueTask.CompletedTask;
                }
            };
        }

        [Fact]
        public void SafeExecuteRetriesWhileNoStatusComesBack()
        {
            var sent = 0;
            var response = ClosedPortClient().SafeExecute<object>(CountedRequest(() => sent++), null, retryCount: 2, sleepSeconds: 0);

            // retryCount 2 gives one first try plus two retries, so three sends. sleepSeconds 0
            // avoids waiting between them.
            Assert.Equal(3, sent);
            // With no response, StatusCode keeps its default of 0.
            Assert.Equal(default, response.StatusCode);
        }

        [Fact]
        public void CachedExecuteDropsFailedResponseFromCache()
        {
            var sent = 0;
            var client = ClosedPortClient();
            var cache = new CachingService();

            Assert.False(client.CachedExecute<object>(CountedRequest(() => sent++), null, cache, "key").IsSuccessful);
            client.CachedExecute<object>(CountedRequest(() => sent++), null, cache, "key");

            // The failed response is not kept under "key", so the second call sends again, for two
            // sends in total.
            Assert.Equal(2, sent);
        }
    }
}
