/*
 * A single flag that callers read or set to block resource moves.
 */
namespace Dravavik.Common.Contracts;

public interface IControlUserAction
{
    bool BlockResourceMove { get; set; }
}
