namespace Clients.Ixtano.Models
{
    /// <summary>
    /// Ответ сервиса меню с данными в поле data
    /// </summary>
    public class ResponseMenuServiceData<T>
    {
        /// <summary>
        /// Данные ответа
        /// </summary>
        public T? Data { get; set; }
    }
}
