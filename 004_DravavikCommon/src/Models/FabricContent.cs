/*
 * The message type DataFabric publishes: any content, its sender id, a play-mode flag, and player
 * and fabric actions.
 */
namespace Dravavik.Common.Models
{
    public class FabricContent
    {
        public object Content { get; set; }
        public bool IsUpdatedPlayMode { get; set; }
        public string SenderId { get; set; }
        public PlayerAction PlayerAction { get; set; }
        public FabricAction FabricAction { get; set; }
    }
}
