namespace Dravavik.Common.Contracts;

public enum ChimeType
{
}
