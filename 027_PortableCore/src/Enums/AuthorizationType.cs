/*
 * Two authorization values; Portal and UserPassword are aliases equal to None and Password.
 */
namespace Portable.Core.Enums
{
    public enum AuthorizationType
    {
        None,
        Password,
        Portal = None,
        UserPassword = Password
    }
}
