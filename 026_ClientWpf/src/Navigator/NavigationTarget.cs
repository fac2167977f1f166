namespace Client.Wpf.Navigator
{
    /// <summary>
    /// Определяет цель навигации
    /// </summary>
    public enum NavigationTarget
	{
        /// <summary>
        /// Выполнить навигацию на текущей странице
        /// </summary>
        Self,
        /// <summary>
        /// Выполнить навигацию на новой странице
        /// </summary>
        NewTab,
        /// <summary>
        /// Выполнить навигацию в новом окне
        /// </summary>
        NewWindow,
        /// <summary>
        /// Передать обработку этого навигационного запроса в систему
        /// </summary>
        System
    }
}
