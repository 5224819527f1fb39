/*
 * SailPlay reply statuses and the registration type, both exchanged by name.
 */
namespace Clients.SailPlay.Enums
{
    public enum ResponceStatus
    {
        ok,
        error
    }

    public enum RegistrationType
    {
        Auto
    }
}
