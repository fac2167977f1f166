using System;
using System.Windows;
using Client.Wpf.Services.WebBrowserManagerService;

namespace Client.Wpf.Services
{
  /// <summary>
  /// Интерфейс для работы с WebBrowserControl
  /// </summary>
  public interface IWebBrowserManagerService
  {
    /// <summary>
    /// With autoCreateBrowser false, the caller must call CreateBrowser on the result. The render
    /// is IDisposable and the caller disposes it.
    /// </summary>
    IWebOffScreenRender CreateOffScreenRender(Size outputSize, bool autoCreateBrowser = true);

    /// <summary>
    /// Устанавливает cookie для браузера
    /// </summary>
    /// <param name="uri">Адрес, где действительны эта cookies, cookie становится доступными после перезагрузки страницы</param>
    /// <param name="domain">Домен для cookie </param>
    /// <param name="key">Ключ</param>
    /// <param name="value">Значение</param>
    /// <param name="expires">Дата окончания действия</param>
    void SetGlobalCookies(Uri uri, string domain, string key, string value, DateTime expires);

    /// <summary>
    /// Удаляет cookie
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="key"></param>
    void RemoveCookie(Uri uri, string key);

    /// <summary>
    /// Удаляет все cookiess
    /// </summary>
    void RemoveAllCookies();
  }
}
