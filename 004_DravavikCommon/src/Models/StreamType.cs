/*
 * An enum that has a single member, OpenUrl, and nothing else.
 */
namespace Dravavik.Common.Models;

public enum StreamType
{
    OpenUrl
}
