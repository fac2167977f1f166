using ContentService.Portable.Entities;

namespace ContentService.Interfaces
{
    /// <summary>
    /// Catalogues, by catalogue id.
    /// </summary>
    public interface ICatalogRepository : IRepository<CatalogItem>
    {
    }
}
