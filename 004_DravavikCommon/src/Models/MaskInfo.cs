namespace Dravavik.Common.Models;

public class MaskInfo
{
}
