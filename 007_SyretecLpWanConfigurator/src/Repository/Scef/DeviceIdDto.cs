/*
 * Pairs a numeric device id with its external string id. The empty constructor and setters let it
 * be filled one property at a time.
 */
namespace Syretec.LpWan.Configurator.Repository.Scef
{
    public class DeviceIdDto
    {
        public DeviceIdDto() { }
        public DeviceIdDto(int id, string externalId)
        {
            Id = id;
            ExternalId = externalId;
        }

        public int Id { get; set; }
        public string ExternalId { get; set; }
    }
}
