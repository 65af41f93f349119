using LuggageBox.BasicStructure.Enums;

using System;

namespace LuggageBox.BasicStructure.Entities
{
    /// <summary>
    /// Проблемное обращение
    /// </summary>
    public class IssueReportModel
    {
        /// <summary>
        /// Id проблемного обращения
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Id постоматы
        /// </summary>
        public Guid ParcelTerminalId { get; set; }

        /// <summary>
        /// Тип
        /// </summary>
        public IssueReportTypeEnum Type { get; set; }

        /// <summary>
        /// Метод
        /// </summary>
        public IssueLogLevelEnum LogLevel { get; set; }

        /// <summary>
        /// Описание
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Признак синхронизированного проблемного обращения
        /// </summary>
        public bool IsSync { get; set; }

        /// <summary>
        /// Дата создания обращения
        /// </summary>
        public DateTime CreatedAt { get; set; }
    }
}
