/*
 * Declares string constants naming the comparisons the arithmetic-to-bool converter accepts.
 */
namespace Dravavik.Monitoring.Converters
{
    public class ArithmeticOperation
    {
        public const string GT = "GT";
        public const string EQ = "EQ";
    }

}
