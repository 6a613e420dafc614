/*
 * Returns the current DateTime from one parameterless method.
 */
namespace Dravavik.Common.Contracts;

public interface ITimeService
{
    DateTime GetCurrentTime();
}
