namespace Dravavik.Common.Models.App;

/// <summary>
/// Unknown is zero, the value of an unset state.
/// </summary>
public enum State
{
    Unknown,
    Activated,
    Error,
    Expired,
    Free,
    Trial,
    Valid,
    // The Configuration module (006) uses these.
    Licensed,
    Evaluation
}
