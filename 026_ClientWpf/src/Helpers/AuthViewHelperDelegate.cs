namespace Client.Wpf.Helpers
{
    /// <summary>
    /// Делегат фабрики представления интерфейса авторизации
    /// </summary>
    /// <returns></returns>
    public delegate IAuthViewHelper AuthViewHelperDelegate();
}
