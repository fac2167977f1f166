/*
 * Wraps the catalog and bundle models as storable entities; each From copies a model into its
 * entity type through a JSON round trip in Upcast.
 */
using DalraRex;
using ContentService.Portable.Interfaces;
using Newtonsoft.Json;

namespace ContentService.Portable.Entities
{
    public class CatalogItem : Catalog, IEntity
    {
        public static CatalogItem From(Catalog catalog)
        {
            var target = Upcast<CatalogItem>.From(catalog);
            return target;
        }
    }


    public class BundleItem : Bundle, IEntity
    {
        public static BundleItem From(Bundle source)
        {
            var target = Upcast<BundleItem>.From(source);
            return target;
        }
    }
}
