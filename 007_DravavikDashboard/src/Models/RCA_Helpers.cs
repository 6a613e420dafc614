namespace Dravavik.Dashboard.Models
{
}
