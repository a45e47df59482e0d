namespace Clients.Ixtano.Models
{
    /// <summary>
    /// Ответ сервиса организаций с одним значением
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Успешность запроса
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Данные ответа
        /// </summary>
        public ResponseValue Data { get; set; } = new ResponseValue();
    }
}
