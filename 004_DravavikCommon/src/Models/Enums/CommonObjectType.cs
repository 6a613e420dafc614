namespace Dravavik.Common.Models.Enums
{
    /// <summary>
    /// Server-wide objects that a SystemEvent names through its SourceType number (006
    /// AccessListConfigVm casts SourceType to it). The server's own code is not known here:
    /// AccessList takes the number after SourceType.AuthorizationRole in the security block.
    /// </summary>
    public enum CommonObjectType : long
    {
        AccessList = 0x517
    }
}
