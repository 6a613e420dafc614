namespace Dravavik.Configuration.ViewModels.Advanced.Rules;

/// <summary>
/// This enum specifies the different types of Member.
/// </summary>
public enum MemberType
{
    /// <summary>
    /// SourceType is the default value 0.
    /// </summary>
    SourceType,
    EventType,
    EventState,
    SourceId,
    ExtraDataXml,
}
