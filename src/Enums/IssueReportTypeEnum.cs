namespace LuggageBox.BasicStructure.Enums
{
    /// <summary>
    /// Тип проблемного обращения
    /// </summary>
    public enum IssueReportTypeEnum
    {
        /// <summary>
        /// Неизвестный тип
        /// </summary>
        None,
        /// <summary>
        /// Проблемное обращение клиентской части
        /// </summary>
        Client,
        /// <summary>
        /// Проблемное обращение с Windows системой
        /// </summary>
        System,
        /// <summary>
        /// Проблемное обращение с CCTV
        /// </summary>
        Intrusion,
        /// <summary>
        /// Проблемное обращение с видеокартой
        /// </summary>
        Hardware,
        /// <summary>
        /// Проблемное обращение с процессором
        /// </summary>
        CPU,
        /// <summary>
        /// Проблемное обращение с замками ячеек
        /// </summary>
        Lock,
        /// <summary>
        /// Проблемное обращение с памятью
        /// </summary>
        Memory,
        /// <summary>
        /// Проблемное обращение с Box части
        /// </summary>
        Box,
        /// <summary>
        /// Проблемное обращение с контроллером
        /// </summary>
        Controller,
        /// <summary>
        /// Проблемное обращение с ридерами
        /// </summary>
        Scanners,
        /// <summary>
        /// Проблемное обращение с сенсорами двери
        /// </summary>
        Sensors,
        /// <summary>
        /// Проблемное обращение с RAM
        /// </summary>
        RAM,
        /// <summary>
        /// Проблемное обращение со сканированным штрих-кодом
        /// </summary>
        ScannedCode,
        /// <summary>
        /// Проблемное обращение с дисплеем
        /// </summary>
        Display,
    }
}
