// The library's start: creates the clients from arguments or environment, prints what each job returns,
// then prints each organization change that arrives over the WebSocket until Enter is pressed.
//   dotnet run --project example -- <menu url> <menu token> <organization url> <organization token> <terminal id>
// or with MENU_URL, MENU_TOKEN, ORGANIZATION_URL, ORGANIZATION_TOKEN and TERMINAL_ID set.
using System;
using System.Linq;
using System.Threading.Tasks;
using Clients.Ixtano.Clients;
using Clients.Ixtano.Enums;
using Clients.Ixtano.Models;
using LazyCache;
using Serilog;

// The positional argument at index wins over the environment variable, and a missing setting
// becomes an empty string. For example, with two arguments the menu URL and token come from them,
// and the organization URL, token and terminal ID come from the environment.
string Setting(int index, string name) => args.Length > index ? args[index] : Environment.GetEnvironmentVariable(name) ?? string.Empty;

var config = new IxtanoConfig
{
    MenuUrl = Setting(0, "MENU_URL"),
    MenuToken = Setting(1, "MENU_TOKEN"),
    OrganizationUrl = Setting(2, "ORGANIZATION_URL"),
    OrganizationToken = Setting(3, "ORGANIZATION_TOKEN"),
    TerminalId = Setting(4, "TERMINAL_ID")
};
// The parameterless CachingService uses one static cache that all its instances share, and both
// clients below receive this same instance.
var cache = new CachingService();
var logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();

var menuItemsClient = new MenuItemsClient(config, logger, cache);
// ToList enumerates the menu once, so it can be counted and indexed below.
var menu = menuItemsClient.GetMenuItems().ToList();
Console.WriteLine($"Menu: {string.Join(", ", menu.Select(item => $"{item.Id} {item.Name}"))}");
// Guards menu[0] against an empty menu, which the tests expect for a refused menu token.
if (menu.Count > 0)
{
    // GetProduct gives null for an unknown ID (the tests assert this), hence the null-conditional
    // access.
    Console.WriteLine($"Product {menu[0].Id}: {menuItemsClient.GetProduct(menu[0].Id)?.Name}");
    // Skip(1) asks for every ID after the first one. With a one-item menu the list is empty.
    Console.WriteLine($"Products by ids: {string.Join(", ", menuItemsClient.GetProduct(menu.Skip(1).Select(item => item.Id).ToList()).Select(item => item.Name))}");
}
// An unknown path makes GetMarkedProducts throw HttpRequestException, which would end the program
// here.
Console.WriteLine($"Marked products: {string.Join(", ", menuItemsClient.GetMarkedProducts("/api/v1/products/marked").Select(item => $"{item.Id} {item.Name}"))}");
Console.WriteLine($"Fiscal cheque webhook saved: {menuItemsClient.SaveFiscalCheque(new WebhookData { OrderId = Guid.NewGuid(), Status = WebhookStatus.success })}");

var organizationClient = new OrganizationClient(config, logger, cache);
Console.WriteLine($"Organizations: {string.Join(", ", organizationClient.GetOrganizations().Select(item => $"{item.Id} {item.Name}"))}");
Console.WriteLine($"Terminal's organization: {organizationClient.GetOrganization()?.Name}");
Console.WriteLine($"QR code value: {organizationClient.GetQrCodeValue()}");
Console.WriteLine($"WebSocket address: {organizationClient.GetWebSocketAddress()}");

var webSocketClient = new WebSocketOrganizationClient(organizationClient, cache, logger, config);
var ended = new TaskCompletionSource();
// Both the error and the completion handlers end the wait below, so the program stops whichever
// way the stream finishes.
webSocketClient.GetChangeOrganizationSetting().Subscribe(
    organization => Console.WriteLine($"Organization changed: {organization?.Id} {organization?.Name}"),
    error =>
    {
        Console.WriteLine($"WebSocket failed: {error.Message}");
        // TrySetResult does not throw if the source is already completed.
        ended.TrySetResult();
    },
    () => ended.TrySetResult());
webSocketClient.Start();
Console.WriteLine("Following organization changes; press Enter to stop.");
// ReadLine runs on the thread pool, so the program returns on Enter or when the stream ends,
// whichever comes first.
await Task.WhenAny(ended.Task, Task.Run(Console.ReadLine));
