namespace Syretec.LpWan.Configurator.Exceptions
{
    /// <summary>
    /// The message names the missing template id, in Russian.
    /// </summary>
    public class TemplateNotFoundException : NotFoundException
    {
        public TemplateNotFoundException(int id)
            : base($"Шаблон конфигурации {id} не найден")
        {
        }
    }
}
