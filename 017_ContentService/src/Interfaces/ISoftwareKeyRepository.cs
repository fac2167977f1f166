using ContentService.Portable.Entities;

namespace ContentService.Interfaces
{
    /// <summary>
    /// Software keys of the accounts, by key number.
    /// </summary>
    public interface ISoftwareKeyRepository : IRepository<SoftwareKeyItem>
    {
    }
}
