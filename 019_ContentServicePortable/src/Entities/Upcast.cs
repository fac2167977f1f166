/*
 * Copies a model into an entity subtype by serializing it to JSON and reading the text back as the
 * subtype.
 */
using ContentService.Portable.Interfaces;
using Newtonsoft.Json;

namespace ContentService.Portable.Entities
{
    internal class Upcast<T> where T : IEntity
    {
        public static T From<M>(M model) where M : DalraRex.ObbetroEntity
        {
            var text = JsonConvert.SerializeObject(model);
            var item = JsonConvert.DeserializeObject<T>(text);
            return item;
        }

    }
    
}
