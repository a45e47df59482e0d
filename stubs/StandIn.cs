// Stand-in for the menu and organization services, written from the calls of the clients in src/
// and ../shared/wire.md. It serves the data of a JSON file given at start on 127.0.0.1:
//   dotnet run --project stubs -- stubs/data.json [http://127.0.0.1:5080]
using System.Collections.Concurrent;
using System.Net.WebSockets;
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
    /// A message from a WebSocket client; only pusher:subscribe is read.
    /// </summary>
    public record ClientMessage(string Event, SubscribeData? Data);

    /// <summary>
    /// The data of pusher:subscribe.
    /// </summary>
    public record SubscribeData(string Channel, string? Auth);

    /// <summary>
    /// Both services in one ASP.NET Core program.
    /// </summary>
    public sealed class StandIn : IAsyncDisposable
    {
        private readonly WebApplication _app;
        private readonly Timer _watch;
        private readonly SemaphoreSlim _send = new(1);
        private readonly List<(WebSocket Socket, string Channel)> _subscriptions = new();
        private string _text;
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

        /// <summary>
        /// Channels subscribed now, one entry per socket and channel.
        /// </summary>
        public List<string> Channels
        {
            get
            {
                lock (_subscriptions)
                    return _subscriptions.Select(item => item.Channel).ToList();
            }
        }

        private StandIn(string dataFile, string url)
        {
            _text = File.ReadAllText(dataFile);
            _data = JsonSerializer.Deserialize<ServiceData>(_text, JsonSerializerOptions.Web)!;
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            _app = builder.Build();
            _app.UseWebSockets();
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
            _app.Map("/app", Connect);
            _watch = new Timer(_ => _ = Reload(dataFile), null, 500, 500);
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

        /// <summary>
        /// Aborts every subscribed socket, as a network drop does.
        /// </summary>
        public void Drop()
        {
            lock (_subscriptions)
            {
                foreach (var (socket, _) in _subscriptions)
                    socket.Abort();
                _subscriptions.Clear();
            }
        }

        public ValueTask DisposeAsync()
        {
            _watch.Dispose();
            return _app.DisposeAsync();
        }

        /// <summary>
        /// A Pusher-style socket: connection_established with a socket id, then signed subscriptions.
        /// </summary>
        private async Task Connect(HttpContext context)
        {
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            var socketId = $"{Random.Shared.Next()}.{Random.Shared.Next()}";
            var buffer = new byte[8192];
            try
            {
                await Send(socket, "pusher:connection_established", null, new { socket_id = socketId });
                while (true)
                {
                    var received = await socket.ReceiveAsync(buffer, context.RequestAborted);
                    if (received.MessageType == WebSocketMessageType.Close)
                        return;
                    var message = JsonSerializer.Deserialize<ClientMessage>(buffer.AsSpan(0, received.Count), JsonSerializerOptions.Web)!;
                    if (message.Event != "pusher:subscribe" || message.Data == null)
                        continue;
                    if (message.Data.Auth != Sign(socketId, message.Data.Channel))
                    {
                        await Send(socket, "pusher:error", null, new { message = "Invalid signature", code = 4009 });
                        continue;
                    }
                    lock (_subscriptions)
                        _subscriptions.Add((socket, message.Data.Channel));
                    await Send(socket, "pusher_internal:subscription_succeeded", message.Data.Channel, new { });
                }
            }
            finally
            {
                lock (_subscriptions)
                    _subscriptions.RemoveAll(item => item.Socket == socket);
            }
        }

        /// <summary>
        /// Reads the data file again when it changed, and sends OrganizationFiscalsUpdated on the
        /// channel of each organization whose entry changed.
        /// </summary>
        private async Task Reload(string dataFile)
        {
            var text = File.ReadAllText(dataFile);
            if (text == _text)
                return;
            var data = JsonSerializer.Deserialize<ServiceData>(text, JsonSerializerOptions.Web)!;
            var changed = data.Organizations.Except(_data.Organizations).ToList();
            (_text, _data) = (text, data);
            foreach (var item in changed)
            {
                var channel = $"private-organization-fiscal-{item.Id}";
                List<WebSocket> sockets;
                lock (_subscriptions)
                    sockets = _subscriptions.Where(entry => entry.Channel == channel).Select(entry => entry.Socket).ToList();
                foreach (var socket in sockets)
                    await Send(socket, "App\\Events\\OrganizationFiscalsUpdated", channel, item);
            }
        }

        /// <summary>
        /// A Pusher message, its data a JSON string; one send at a time.
        /// </summary>
        private async Task Send(WebSocket socket, string @event, string? channel, object data)
        {
            var message = JsonSerializer.Serialize(new { @event, channel, data = JsonSerializer.Serialize(data, JsonSerializerOptions.Web) });
            await _send.WaitAsync();
            try
            {
                await socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, default);
            }
            finally
            {
                _send.Release();
            }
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
