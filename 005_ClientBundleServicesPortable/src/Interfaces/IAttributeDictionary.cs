/*
 * Named attribute store; the shown implementation treats null as absent on get and set.
 */
using System.Collections.Generic;

namespace Client.BundleServices.Portable.Interfaces
{
    public interface IAttributeDictionary
    {
        object this[string name]
        {
            get; set;
        }

        List<string> GetNames();

        void Clear();
    }
}
