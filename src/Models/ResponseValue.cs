namespace Clients.Ixtano.Models
{
    /// <summary>
    /// Значение в ответе сервиса организаций
    /// </summary>
    public class ResponseValue
    {
        /// <summary>
        /// Значение
        /// </summary>
        public string Value { get; set; } = string.Empty;
    }
}
