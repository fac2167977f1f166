/*
 * Adds no members to AudioFragment; only its type differs.
 */
namespace Client.ContentServices.Portable.Classes
{
    public class AudioOverlayFragment : AudioFragment
    { }
}
