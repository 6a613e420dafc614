/*
 * Describes a door with its panel, customer, time zone, readers and camera integrator. Every id is
 * a nullable uint, so a missing id stays null instead of becoming zero. The reader and integrator
 * members are typed object, so they accept values of any shape.
 */
namespace Dravavik.Common.Models
{
    public class VAXDoor
    {
        public object CameraIntegrator { get; set; }
        public uint? CameraIntegratorId { get; set; }
        public uint? CustomerId { get; set; }
        public string Description { get; set; }
        public uint? DoorTimeZoneId { get; set; }
        public uint? Id { get; set; }
        public object InsideReader { get; set; }
        public uint? InsideReaderId { get; set; }
        public string Name { get; set; }
        public object OutsideReader { get; set; }
        public uint? OutsideReaderId { get; set; }
        public uint? ParentPanelId { get; set; }
    }

}
