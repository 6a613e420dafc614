namespace Dravavik.Common.Helpers;

public class ResizableStateChain
{
}
