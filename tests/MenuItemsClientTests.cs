/*
 * Each test starts its own StandIn from TestData.Data on a free port and points a MenuItemsClient
 * at it through Config. It then calls the client synchronously and checks the results, and
 * sometimes what the server recorded. await using disposes the server at the end of each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Clients.Ixtano.Clients;
using Clients.Ixtano.Enums;
using Clients.Ixtano.Models;
using Serilog.Core;
using Xunit;
using static Clients.Ixtano.Tests.TestData;

namespace Clients.Ixtano.Tests
{
    /// <summary>
    /// The jobs of MenuItemsClient against the stand-in.
    /// </summary>
    public class MenuItemsClientTests
    {
        [Fact]
        public async Task GetMenuItemsReturnsEachProductOnce()
        {
            await using var standIn = await Start(Data, out _);
            // Uses the two-argument constructor, which takes no cache.
            var client = new MenuItemsClient(Config(standIn), Logger.None);

            var menu = client.GetMenuItems().ToList();

            // The data lists Tea twice, so expecting three IDs means duplicates are expected to
            // collapse by ID. Ordering both sides makes the order of the menu irrelevant.
            Assert.Equal(new[] { Tea, Coffee, Cake }.Order(), menu.Select(item => item.Id).Order());
            Assert.Equal("Coffee", menu.Single(item => item.Id == Coffee).Name);
        }

        [Fact]
        public async Task GetProductFindsProductsById()
        {
            await using var standIn = await Start(Data, out _);
            var client = new MenuItemsClient(Config(standIn), Logger.None);

            Assert.Equal("Cake", client.GetProduct(Cake).Name);
            // An ID the server does not list gives null rather than an exception.
            Assert.Null(client.GetProduct(Guid.NewGuid()));
            Assert.Equal(new[] { Coffee, Cake }.Order(), client.GetProduct(new List<Guid> { Coffee, Cake }).Select(item => item.Id).Order());
        }

        [Fact]
        public async Task SaveFiscalChequeSendsTheOrder()
        {
            await using var standIn = await Start(Data, out _);
            var client = new MenuItemsClient(Config(standIn), Logger.None);
            var orderId = Guid.NewGuid();

            // The server's handler answers 400 when order_id or status is missing. It records the
            // webhook only when both are present.
            Assert.True(client.SaveFiscalCheque(new WebhookData { OrderId = orderId, Status = WebhookStatus.success }));

            var webhook = Assert.Single(standIn.Webhooks);
            Assert.Equal(orderId, webhook.OrderId);
            // StringEnumConverter on WebhookData.Status sends the enum name, so the server sees
            // the string "success".
            Assert.Equal("success", webhook.Status);
        }

        [Fact]
        public async Task WrongTokenGivesEmptyMenuAndRefusedCheque()
        {
            await using var standIn = await Start(Data, out _);
            // The server's group filter answers 401 to any other bearer token.
            var client = new MenuItemsClient(Config(standIn, menuToken: "wrong"), Logger.None);

            // A 401 is expected to give an empty menu and false, not an exception. No webhook is
            // recorded, because the filter stops the request before the handler.
            Assert.Empty(client.GetMenuItems());
            Assert.False(client.SaveFiscalCheque(new WebhookData { OrderId = Guid.NewGuid(), Status = WebhookStatus.error }));
            Assert.Empty(standIn.Webhooks);
        }

        [Fact]
        public async Task GetMarkedProductsReturnsThemAndThrowsOnUnknownPath()
        {
            await using var standIn = await Start(Data, out _);
            var client = new MenuItemsClient(Config(standIn), Logger.None);

            Assert.Equal("Beer", Assert.Single(client.GetMarkedProducts("/api/v1/products/marked")).Name);
            // An unmapped path gets 404 from ASP.NET Core. Unlike the 401 above, the client is
            // expected to throw.
            Assert.Throws<HttpRequestException>(() => client.GetMarkedProducts("/api/v1/products/unknown"));
        }
    }
}
