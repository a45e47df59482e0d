/*
 * Each test gets a fresh StandIn and its own cache from NewCache, because the default
 * CachingService shares one static cache that would carry cached results from one test to the
 * next.
 */
using System.Linq;
using System.Threading.Tasks;
using Clients.Ixtano.Clients;
using Serilog.Core;
using Xunit;
using static Clients.Ixtano.Tests.TestData;

namespace Clients.Ixtano.Tests
{
    /// <summary>
    /// The jobs of OrganizationClient against the stand-in.
    /// </summary>
    public class OrganizationClientTests
    {
        [Fact]
        public async Task GetOrganizationsIsCachedAndFindsTheTerminalOrganization()
        {
            await using var standIn = await Start(Data, out _);
            var client = new OrganizationClient(Config(standIn), Logger.None, NewCache());

            // The IDs come back in the data file's order: Bakery, then Cafe.
            Assert.Equal(new[] { Bakery, Cafe }, client.GetOrganizations().Select(item => item.Id));
            Assert.Equal("Cafe", client.GetOrganization().Name);
            // Both calls above are served by a single HTTP request, so GetOrganization is expected
            // to reuse the cached list and pick the entry whose ID equals TerminalId (Cafe).
            Assert.Single(standIn.Requests, path => path == "/api/v1/organizations");
        }

        [Fact]
        public async Task GetQrCodeValueGivesTheSettingOrEmpty()
        {
            await using var standIn = await Start(Data, out _);
            // The with expression copies Data with no settings, for a second server that has no
            // QR_URL_CHEQUE setting.
            await using var withoutQr = await Start(Data with { Settings = [] }, out _);

            Assert.Equal("https://qr.test/cheque", new OrganizationClient(Config(standIn), Logger.None, NewCache()).GetQrCodeValue());
            // Without the setting, the value is expected to be an empty string, not null.
            Assert.Equal(string.Empty, new OrganizationClient(Config(withoutQr), Logger.None, NewCache()).GetQrCodeValue());
        }

        [Fact]
        public async Task GetWebSocketAddressAndAuth()
        {
            await using var standIn = await Start(Data, out _);
            var client = new OrganizationClient(Config(standIn), Logger.None, NewCache());
            var channel = $"private-organization-fiscal-{Cafe}";

            Assert.Equal(standIn.Url.Replace("http:", "ws:") + "/app", client.GetWebSocketAddress());
            var auth = client.GetWebSocketAuth("123.456", channel);
            Assert.StartsWith("key:", auth);
            // The result must match the server's own "key:hex" HMAC of "123.456:channel", where
            // "key" is Data.Key.
            Assert.Equal(standIn.Sign("123.456", channel), auth);
        }
    }
}
