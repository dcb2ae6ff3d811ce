namespace Syretec.LpWan.Configurator.WebApp.Options
{
    /// <summary>
    /// Настройки CORS
    /// </summary>
    public class CorsOptions
    {
        /// <summary>
        /// Массив адресов, с которыми позволено вести обмен
        /// </summary>
        public string[] Origins { get; set; }
    }
}
