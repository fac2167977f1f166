/*
 * Builds a content usage period for a normalized URI; the tracker treats a null result as nothing
 * to save.
 */
using System.Threading.Tasks;
using Models.Portable;

namespace Client.AppServices.Portable.Interfaces
{
    public interface IContentUsagePeriodConverter
    {
        Task<ContentUsagePeriod> FromUriAsync(string uri);
    }
}
