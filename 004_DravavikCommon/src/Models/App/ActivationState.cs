/*
 * Activation progress; Unknown is 0, the value before any state is set.
 */
namespace Dravavik.Common.Models.App;

public enum ActivationState
{
    Unknown,
    Idle,
    InProgress
}
