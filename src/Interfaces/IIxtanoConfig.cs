/*
 * Defines settable string settings: a token and URL each for menu and organization, plus
 * TerminalId.
 */
namespace Clients.Ixtano.Interfaces
{
    public interface IIxtanoConfig
    {
        string MenuToken { get; set; }
        string MenuUrl { get; set; }
        string OrganizationToken { get; set; }
        string OrganizationUrl { get; set; }
        string TerminalId { get; set; }
    }
}
