/*
 * An empty model class that declares no members of its own.
 */
namespace Dravavik.Common.Models;

public class RelayStateModel
{
}
