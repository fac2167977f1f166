namespace Client.Wpf.Helpers
{
  #region Данные для UI-компонентов
  /// <summary>
  /// Данные для UI-компонентов
  /// </summary>
  public interface ISettingsViewHelper
  {
    /// <summary>
    /// Признак, что используется режим "Read-Only"
    /// </summary>
    bool ReadOnlyMode { get; }

    /// <summary>
    /// Параметр, что указывает на необходимость автоматически проверять наличие обновления при запуске программы
    /// </summary>
    bool AutoCheckForUpdates { get; }

    /// <summary>
    /// Параметр, что указывает на необходиомсть автоматически перейти в режим Slate-mode
    /// </summary>
    bool AutoDetectSlateMode { get; }

    /// <summary>
    /// Параметр, что указывает, что программа используется на плазменной панели
    /// </summary>
    bool IsInSlateMode { get; }
  }
  #endregion

  /// <summary>
  /// Делегат фабрики представления настроек
  /// </summary>
  /// <returns></returns>
  public delegate ISettingsViewHelper SettingsViewHelperDelegate();
}
