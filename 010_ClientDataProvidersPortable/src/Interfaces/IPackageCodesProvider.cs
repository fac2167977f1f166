/*
 * Declares a single asynchronous operation that activates a package code.
 */
using System.Threading.Tasks;

namespace Client.DataProviders.Portable.Interfaces
{
    public interface IPackageCodesProvider
    {
        Task ActivateCode(string code);
    }
}
