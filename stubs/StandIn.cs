// Stand-in for the menu and organization services, written from the calls of the clients in src/
// and ../shared/wire.md. It serves the data of a JSON file given at start on 127.0.0.1:
//   dotnet run --project stubs -- stubs/data.json [http://127.0.0.1:5080]
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Stubs
{
    /// <summary>
    /// The data file: the two tokens, the WebSocket key and secret, and what the services serve.
    /// </summary>
    public record ServiceData(string MenuToken, string OrganizationToken, string Key, string Secret,
        List<Item> Products, List<Item> MarkedProducts, List<Item> Organizations, List<Setting> Settings);

    /// <summary>
    /// A product, marked product or organization.
    /// </summary>
    public record Item(Guid Id, string Name);

    /// <summary>
    /// A setting of the organization service.
    /// </summary>
    public record Setting(string Name, string Value);

    /// <summary>
    /// A fiscal cheque webhook as received.
    /// </summary>
    public record Webhook([property: JsonPropertyName("order_id")] Guid? OrderId, string? Status);

    /// <summary>
    /// The body of /api/v1/ws/auth.
    /// </summary>
    public record AuthRequest([property: JsonPropertyName("socket_id")] string SocketId,
        [property: JsonPropertyName("channel_name")] string ChannelName);

    /// <summary>
    /// Both services in one ASP.NET Core program.
    /// </summary>
    public sealed class StandIn : IAsyncDisposable
    {
        private readonly WebApplication _app;
        private ServiceData _data;

        /// <summary>
        /// Paths of the requests received, in order.
        /// </summary>
        public ConcurrentQueue<string> Requests { get; } = new();

        /// <summary>
        /// Fiscal cheque webhooks received, in order.
        /// </summary>
        public ConcurrentQueue<Webhook> Webhooks { get; } = new();

        /// <summary>
        /// The address it listens on.
        /// </summary>
        public string Url => _app.Urls.First();

        private StandIn(string dataFile, string url)
        {
            _data = JsonSerializer.Deserialize<ServiceData>(File.ReadAllText(dataFile), JsonSerializerOptions.Web)!;
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            _app = builder.Build();
            _app.Use((context, next) =>
            {
                Requests.Enqueue(context.Request.Path);
                return next(context);
            });

            var menu = Group("/api", () => _data.MenuToken);
            menu.MapGet("/v2/products", () => new { success = true, products = _data.Products });
            menu.MapGet("/v1/products/marked", () => new { data = _data.MarkedProducts });
            menu.MapPost("/v1/orders/fiscal/webhook", (Webhook webhook) =>
            {
                if (webhook.OrderId == null || webhook.Status == null)
                    return Results.BadRequest();
                Webhooks.Enqueue(webhook);
                Console.WriteLine($"Fiscal cheque webhook: order {webhook.OrderId}, status {webhook.Status}");
                return Results.Json(new { success = true });
            });

            var organization = Group("/api/v1", () => _data.OrganizationToken);
            organization.MapGet("/organizations", () => new { success = true, organizations = _data.Organizations });
            organization.MapGet("/settings", () => new { success = true, settings = _data.Settings });
            organization.MapGet("/ws/url", (HttpContext context) => Value($"ws://{context.Request.Host}/app"));
            organization.MapPost("/ws/auth", (AuthRequest request) => Value(Sign(request.SocketId, request.ChannelName)));
        }

        /// <summary>
        /// Starts the stand-in with the data of dataFile; port 0 takes a free one.
        /// </summary>
        public static async Task<StandIn> Start(string dataFile, string url = "http://127.0.0.1:0")
        {
            var standIn = new StandIn(dataFile, url);
            await standIn._app.StartAsync();
            return standIn;
        }

        public static async Task Main(string[] args)
        {
            await using var standIn = await Start(args[0], args.Length > 1 ? args[1] : "http://127.0.0.1:5080");
            Console.WriteLine($"Stand-in for the menu and organization services on {standIn.Url}, data {args[0]}");
            await standIn._app.WaitForShutdownAsync();
        }

        /// <summary>
        /// "key:hex HMAC-SHA256 of socket_id:channel_name" with the secret of the data file.
        /// </summary>
        public string Sign(string socketId, string channel)
        {
            var hash = HMACSHA256.HashData(Encoding.UTF8.GetBytes(_data.Secret), Encoding.UTF8.GetBytes($"{socketId}:{channel}"));
            return $"{_data.Key}:{Convert.ToHexStringLower(hash)}";
        }

        public ValueTask DisposeAsync()
        {
            return _app.DisposeAsync();
        }

        private static IResult Value(string value)
        {
            return Results.Json(new { success = true, data = new { value } });
        }

        /// <summary>
        /// Routes under prefix that answer 401 without "Bearer token".
        /// </summary>
        private RouteGroupBuilder Group(string prefix, Func<string> token)
        {
            var group = _app.MapGroup(prefix);
            group.AddEndpointFilter(async (context, next) =>
                context.HttpContext.Request.Headers.Authorization == $"Bearer {token()}" ? await next(context) : Results.Unauthorized());
            return group;
        }
    }
}
