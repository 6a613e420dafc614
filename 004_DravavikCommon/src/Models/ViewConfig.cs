namespace Dravavik.Common.Models;

public class ViewConfig
{
}
