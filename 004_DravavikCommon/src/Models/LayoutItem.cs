/*
 * Places one item in a layout by id, order and shortcut number.
 */
namespace Dravavik.Common.Models
{
    public class LayoutItem
    {
        public string Id { get; set; }
        public int Order { get; set; }
        public int ShortcutNumber { get; set; }
    }
}
