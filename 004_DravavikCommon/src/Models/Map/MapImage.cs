namespace Dravavik.Common.Models.Map;

public class MapImage
{
}
