/*
 * Wraps a single flag telling whether a checked item exists.
 */
namespace Dravavik.Configuration.Models;

public class ExistenceModel
{
    public bool Exists { get; set; }
}
