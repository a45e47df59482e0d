/*
 * Start hands connecting to the thread pool: StartClient asks the organization client for the
 * socket address, calls GetOrganizations, then opens the socket with disconnection and message
 * handlers attached. Each text message is parsed as a WsMessage and dispatched through the event
 * table. A Connection event answers with a subscribe request whose auth the organization client
 * builds from the socket id and channel. Update events feed the shared subject, startup failures
 * end it with an error, and a stop by the user or on exit completes it.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.WebSockets;
using Clients.Ixtano.Interfaces;
using Clients.Ixtano.Models;
using Clients.Ixtano.Models.WebSocket;
using LazyCache;
using Newtonsoft.Json;
using Serilog;
using Websocket.Client;

namespace Clients.Ixtano.Clients
{
    /// <summary>
    /// Keeps a socket open to the organization service, subscribes to the terminal's private fiscal
    /// channel and reacts to update events by refreshing the cached organization and handing it to
    /// the subscribers of GetChangeOrganizationSetting().
    /// </summary>
    public class WebSocketOrganizationClient : IWebSocketClient
    {
        /// <summary>
        /// Shared by every subscriber; once OnError or OnCompleted has been called, later OnNext
        /// calls from update events no longer reach anyone.
        /// </summary>
        private readonly ISubject<OrganizationDto> _organizationObserver;
        private readonly IOrganizationClient _client;
        private readonly IxtanoConfig _config;
        private readonly IAppCache _cache;
        private readonly ILogger _logger;

        private const string CacheKey = "IxtanoOrganization";
        /// <summary>
        /// Subscribe and IsSubscribe map to empty handlers so these acknowledgements are accepted
        /// instead of reaching the unknown-event exception in ReadResponseMessage.
        /// </summary>
        private readonly Dictionary<EventType, EventHandler> _eventHandlers;
        /// <summary>
        /// Null until StartClient builds it; the null-conditional calls on it do nothing before
        /// then.
        /// </summary>
        private WebsocketClient? _webSocket;   

        public WebSocketOrganizationClient(IOrganizationClient client, IAppCache cache, ILogger logger, IxtanoConfig config)
        {
            _client = client;
            _cache = cache;
            _logger = logger;
            _config = config;
            _organizationObserver = new Subject<OrganizationDto>();
            _eventHandlers = new Dictionary<EventType, EventHandler>
            {
                { EventType.Connection, ConnectionEvent },
                { EventType.Subscribe, _ => { } },
                { EventType.Update, UpdateEvent },
                { EventType.Error, ErrorEvent },
                { EventType.IsSubscribe, _ => { } },
            };
            
            // Logs the running state every five minutes; it reports false while the socket is
            // still null.
            Observable.Interval(TimeSpan.FromMinutes(5)).Subscribe(_ =>
            {
                _logger?.Information($"Status connect websocket: {_webSocket?.IsRunning ?? false}");
            });

        }

        private void ErrorEvent(object message)
        {
            _logger?.Information(message.ToString());
        }

        private void UpdateEvent(object message)
        {
            // The cache entry is removed first so GetOrganization fetches fresh data instead of
            // returning the cached copy; the fresh organization goes to the subscribers.
            _cache?.Remove(CacheKey);
            // When _client is null the subscribers receive null rather than no notification.
            _organizationObserver.OnNext(_client?.GetOrganization(_config.TerminalId));
        }

        private void ConnectionEvent(object message)
        {
            // The handler receives only the Data part of the message, so its string form is parsed
            // a second time to obtain the socket id.
            var wsConnectData = JsonConvert.DeserializeObject<WsConnectData>(message.ToString()); 
            // For a terminal id of 42 the channel is private-organization-fiscal-42; the same
            // string is sent as the channel and passed to GetWebSocketAuth.
            var channel = $"private-organization-fiscal-{_config.TerminalId}"; 
            var wsMessage = new WsMessage
            {
                Event = EventType.Subscribe,
                Data = new WsSubscribeData
                {
                    Channel = channel, Auth = _client?.GetWebSocketAuth(wsConnectData.SocketId, channel),              
                }
            };

            _webSocket?.Send(JsonConvert.SerializeObject(wsMessage));
        }

        private async Task StartClient()
        {
            try
            {
                var url = _client?.GetWebSocketAddress(); 
                if (string.IsNullOrEmpty(url))
                {
                    throw new ArgumentException("Не удалось получить адрес для подключения к WebSocket");
                }

                _client?.GetOrganizations();
                
                // Websocket.Client reconnects by itself when no message arrives within the
                // sixty-minute timeout.
                _webSocket = new WebsocketClient(new Uri(url))
                {
                    Name = "OrganizationClient",
                    ReconnectTimeout = TimeSpan.FromMinutes(60)
                };
                
                _webSocket.ReconnectionHappened.Subscribe(type =>
                {
                    _logger.Information($"WebSocket client reconnect, type: {type}");
                });
                
                // Handlers are attached before Start so that messages and disconnections from the
                // first connection are not missed.
                _webSocket.DisconnectionHappened.Subscribe(Disconnect);              
                _webSocket.MessageReceived.Subscribe(ReadResponseMessage);

                await _webSocket.Start().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Any startup failure, including an empty address, ends the subject with an error;
                // nothing retries, so subscribers get no further updates.
                _organizationObserver?.OnError(e);
            }
        }

        private void Disconnect(DisconnectionInfo info)
        {
            if (info?.Exception != null)
            {
                // A premature close is logged with its message only; other exceptions are logged
                // with the exception attached.
                if (info.Exception is WebSocketException exception && exception.WebSocketErrorCode == WebSocketError.ConnectionClosedPrematurely)
                {
                    _logger?.Information($"Произошёл разрыв WebSocket соединения c сервером: {exception.Message}");
                }
                else
                {
                    _logger?.Information(info.Exception, $"Произошёл разрыв WebSocket соединения c сервером: {info.Exception.Message}");
                }
            }
            else
            {
                _logger?.Information("Соединение с сервером было успешно остановлено");
            }
            
            // Only a stop by the user or on dispose completes the subject; after any other disconnect
            // the client reconnects and subscribers keep receiving notifications.
            if (info?.Type == DisconnectionType.ByUser || info?.Type == DisconnectionType.Exit)
            {
                _organizationObserver.OnCompleted();
            }
        }

        private void ReadResponseMessage(ResponseMessage msg)
        {
            _logger?.Information($"WebSocket receive message: {msg}");
            if (msg == null || msg.MessageType != WebSocketMessageType.Text)
            {
                return;
            }
            
            var message = JsonConvert.DeserializeObject<WsMessage>(msg.Text);
            if (_eventHandlers.TryGetValue(message.Event, out var handler))
            {
                handler(message.Data);
                return;
            }

            // An event type missing from the table raises an ArgumentException inside the message
            // subscription.
            throw new ArgumentException($"Not fount event: {message.Event}");
        }

        public ISubject<OrganizationDto> GetChangeOrganizationSetting()
        {
            // Callers get the subject itself, so they can push values into it as well as
            // subscribe.
            return _organizationObserver;
        }

        public void Start()
        {
            // Returns at once without waiting for the connection; failures reach callers only
            // through the subject's OnError.
            Task.Run(StartClient);
        }
        
        private delegate void EventHandler(object message);
    }
}
