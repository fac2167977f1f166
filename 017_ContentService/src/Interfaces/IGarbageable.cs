/*
 * Declares the cleanup hook used for garbage collector registration, plus the states of a checksum
 * check.
 */
using System.Threading.Tasks;

namespace ContentService.Interfaces
{
    public interface IGarbageable
    {
        Task GarbageCleanup();
    }

    public enum ChecksumResult
    {
        Unknown,
        Valid,
        Invalid,
        Verifying
    }
}
