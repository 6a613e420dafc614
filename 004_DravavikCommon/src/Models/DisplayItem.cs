/*
 * Pairs a name with a string value; the constructor sets both, and both stay writable afterwards.
 */
namespace Dravavik.Common.Models
{
    public class DisplayItem
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public DisplayItem(string name, string value)
        {
            Name=name;
            Value=value;
        }
    }
}
