namespace Dravavik.Search.ViewModels
{
    /// <summary>
    /// The member a rule's condition tests; its name is the first entry of the rule's state.
    /// </summary>
    public enum RuleTypes
    {
        SubEventType,
        Message,
        UserId
    }
}
