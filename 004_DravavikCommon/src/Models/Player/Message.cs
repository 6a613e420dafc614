/*
 * An empty player model class that declares no members at all.
 */
namespace Dravavik.Common.Models.Player
{
    public class Message
    {
    }
}
