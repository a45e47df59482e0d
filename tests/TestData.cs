using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Clients.Ixtano.Models;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Stubs;

namespace Clients.Ixtano.Tests
{
    /// <summary>
    /// The tests' own data for the stand-in, and a config of the clients pointed at it.
    /// </summary>
    public static class TestData
    {
        public static readonly Guid Tea = Guid.Parse("0b6f3c1e-5d4a-4c1b-9a57-1f2e3d4c5b6a");
        public static readonly Guid Coffee = Guid.Parse("7c2d9e8f-1a3b-4c5d-8e6f-7a8b9c0d1e2f");
        public static readonly Guid Cake = Guid.Parse("3e4f5a6b-7c8d-4e9f-a0b1-c2d3e4f5a6b7");
        public static readonly Guid Cafe = Guid.Parse("5f1e2d3c-4b5a-4697-8877-665544332211");
        public static readonly Guid Bakery = Guid.Parse("1a2b3c4d-5e6f-4708-9a1b-2c3d4e5f6a7b");

        public static readonly ServiceData Data = new ServiceData("menu-token", "organization-token", "key", "secret",
            [new Item(Tea, "Tea"), new Item(Coffee, "Coffee"), new Item(Tea, "Tea"), new Item(Cake, "Cake")],
            [new Item(Guid.NewGuid(), "Beer")],
            [new Item(Bakery, "Bakery"), new Item(Cafe, "Cafe")],
            [new Setting("QR_URL_CHEQUE", "https://qr.test/cheque")]);

        /// <summary>
        /// Writes data to a file of its own and starts the stand-in over it.
        /// </summary>
        public static Task<StandIn> Start(ServiceData data, out string dataFile)
        {
            dataFile = Path.GetTempFileName();
            Write(dataFile, data);
            return StandIn.Start(dataFile);
        }

        public static void Write(string dataFile, ServiceData data)
        {
            File.WriteAllText(dataFile, JsonSerializer.Serialize(data, JsonSerializerOptions.Web));
        }

        /// <summary>
        /// A cache of its own: CachingService() shares one static cache between its instances.
        /// </summary>
        public static IAppCache NewCache()
        {
            return new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));
        }

        public static IxtanoConfig Config(StandIn standIn, string menuToken = "menu-token", string organizationToken = "organization-token")
        {
            return new IxtanoConfig
            {
                MenuUrl = standIn.Url,
                MenuToken = menuToken,
                OrganizationUrl = standIn.Url,
                OrganizationToken = organizationToken,
                TerminalId = Cafe.ToString()
            };
        }
    }
}
