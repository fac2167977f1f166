/*
 * Generic storage of objects by string key; Get needs a type with a parameterless constructor.
 */
namespace Client.AppServices.Portable.Interfaces
{
    public interface IKeyValueStorage
    {
        void Set<T>(string key, T obj);
        T Get<T>(string key) where T : new();
    }
}
