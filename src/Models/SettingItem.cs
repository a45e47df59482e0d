namespace Clients.Ixtano.Models
{
    /// <summary>
    /// Настройка организации
    /// </summary>
    public class SettingItem
    {
        /// <summary>
        /// Название настройки
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Значение настройки
        /// </summary>
        public string Value { get; set; } = string.Empty;
    }
}
