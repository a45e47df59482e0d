/*
 * Each test writes its data to a temporary file and starts a StandIn over it. The StandIn's timer
 * reloads that file every 500 ms and sends OrganizationFiscalsUpdated to the sockets subscribed to
 * the channel of each changed organization. The client connects, subscribes to the Cafe channel
 * and publishes each change through GetChangeOrganizationSetting, which the tests turn into tasks
 * with timeouts.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Clients.Ixtano.Clients;
using Serilog.Core;
using Xunit;
using static Clients.Ixtano.Tests.TestData;

namespace Clients.Ixtano.Tests
{
    /// <summary>
    /// WebSocketOrganizationClient following organization changes through the stand-in's socket.
    /// </summary>
    public class WebSocketOrganizationClientTests
    {
        [Fact]
        public async Task ChangeOfTheTerminalOrganizationReachesTheSubscribers()
        {
            await using var standIn = await Start(Data, out var dataFile);
            var cache = NewCache();
            var config = Config(standIn);
            var client = new WebSocketOrganizationClient(new OrganizationClient(config, Logger.None, cache), cache, Logger.None, config);
            var changed = client.GetChangeOrganizationSetting().FirstAsync().ToTask();
            // Both tasks are taken before Start, so neither misses an emission. Skip(1) waits for
            // the second change.
            var changedAfterDrop = client.GetChangeOrganizationSetting().Skip(1).FirstAsync().ToTask();

            client.Start();
            // Writing before the subscription would push to no socket, and the reload keeps the
            // new text, so the change would never be sent.
            await Subscribed(standIn);
            // Only Cafe's name differs, so the reload's Except yields Cafe alone.
            Write(dataFile, Data with { Organizations = [new Stubs.Item(Bakery, "Bakery"), new Stubs.Item(Cafe, "Cafe on the corner")] });

            var organization = await changed.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(Cafe, organization.Id);
            Assert.Equal("Cafe on the corner", organization.Name);

            // After a network drop the client reconnects and the subscribers keep receiving changes.
            standIn.Drop();
            // Drop clears the server's subscriptions, so this waits for the client to reconnect
            // and subscribe again.
            await Subscribed(standIn);
            Write(dataFile, Data with { Organizations = [new Stubs.Item(Bakery, "Bakery"), new Stubs.Item(Cafe, "Cafe by the park")] });
            Assert.Equal("Cafe by the park", (await changedAfterDrop.WaitAsync(TimeSpan.FromSeconds(10))).Name);
        }

        private static async Task Subscribed(Stubs.StandIn standIn)
        {
            // Polls up to 100 times, 100 ms apart (about 10 s), and returns silently on timeout,
            // so a failure then shows up at the later WaitAsync.
            for (var i = 0; i < 100 && !standIn.Channels.Contains($"private-organization-fiscal-{Cafe}"); i++)
                await Task.Delay(100);
        }

        [Fact]
        public async Task RefusedTokenIsReportedThroughOnError()
        {
            await using var standIn = await Start(Data, out _);
            var cache = NewCache();
            // The wrong organization token makes the server answer 401 to the client's requests.
            var config = Config(standIn, organizationToken: "wrong");
            var client = new WebSocketOrganizationClient(new OrganizationClient(config, Logger.None, cache), cache, Logger.None, config);
            var failed = client.GetChangeOrganizationSetting().FirstAsync().ToTask();

            client.Start();

            // FirstAsync turns the OnError notification into the task's exception, which is
            // expected to be ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => failed.WaitAsync(TimeSpan.FromSeconds(10)));
        }
    }
}
