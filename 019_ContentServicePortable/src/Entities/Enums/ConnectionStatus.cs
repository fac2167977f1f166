/*
 * Result of a connection attempt: server unreachable, rejected credentials, or success.
 */
namespace ContentService.Portable.Entities.Enums
{
    public enum ConnectionStatus
    {
        ServerNotAvailable = 0,
        AuthFailure = 1,
        Success = 2
    }
}
