/*
 * Contract for looking up cached byte arrays by string id.
 */
namespace Pelteno.Commons.Storages
{
    public interface CacheStorage
    {
        bool IsExist(string id);

        byte[] Get(string id);
    }
}
