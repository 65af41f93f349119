namespace LuggageBox.BasicStructure.Enums
{
    /// <summary>
    /// Метод проблемного обращения
    /// </summary>
    public enum IssueLogLevelEnum
    {
        /// <summary>
        /// Неизвестный метод
        /// </summary>
        None,
        /// <summary>
        /// Критическое
        /// </summary>
        Critical,
        /// <summary>
        /// Отладочное сообщение
        /// </summary>
        Debug,
        /// <summary>
        /// Ошибка в программе
        /// </summary>
        Error,
        /// <summary>
        /// Информационное сообщение. Обычно задокументированный нормальный поток событий.
        /// </summary>
        Information,
        /// <summary>
        /// Сообщения, помогающие разрабам при поиске ошибок, детали работы приложения
        /// </summary>
        Trace,
        /// <summary>
        /// Ошибки приложения и непредвиденное поведение приложения
        /// </summary>
        Warning,
    }
}
