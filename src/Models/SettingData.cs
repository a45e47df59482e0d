using System.Collections.Generic;

namespace Clients.Ixtano.Models
{
    /// <summary>
    /// Ответ сервиса организаций со списком настроек
    /// </summary>
    public class SettingData
    {
        /// <summary>
        /// Настройки
        /// </summary>
        public List<SettingItem> Settings { get; set; } = new List<SettingItem>();
    }
}
