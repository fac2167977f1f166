using System;
using System.Threading;
using System.Threading.Tasks;
using Client.JavaScriptServices.Portable.WebContentProcessors;
using Client.JavaScriptServices.Portable.WebJsContentBridges;
using Client.Wpf.Services.WebBrowserManagerService;

namespace Client.Wpf.Services
{
  /// <summary>
  /// Combines browser control, JavaScript evaluation and disposal in one type, so a single object
  /// is disposed after use.
  /// </summary>
  public interface IWebOffScreenRender : IWebOffScreenBrowser, IWebJsEvalutor, IDisposable
  {
    /// <summary>
    /// Создает экземпляр браузера (создание браузера выполняется в отдельном потоке)
    /// </summary>
    void CreateBrowser();
    /// <summary>
    /// Takes a CancellationToken so a long PDF render can be abandoned.
    /// </summary>
    Task PrintToPdfAsync(string outputPath, CancellationToken cancellationToken);
  }
}
