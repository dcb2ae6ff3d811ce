/*
 * Service exception whose message reports that a modem with the given id wasn't found.
 */
namespace Bootstrap2;

internal class InstanceHolder : App.Errors.ServiceException
{
    public InstanceHolder(int id) : base($"Модем {id} не найден") { }
}
