/*
 * Supplies one static array of ten hex color strings in #RRGGBB form for shared use.
 */
namespace Dravavik.Dashboard.Constants
{
    public class ColorConstants
    {
        public ColorConstants()
        {

        }
        public static string[] colorsInfo =
        [
        "#1f77b4",
        "#ff7f0e",
        "#2ca02c",
        "#d62728",
        "#9467bd",
        "#8c564b",
        "#e377c2",
        "#7f7f7f",
        "#bcbd22",
        "#17becf"
        ];
    }
}
