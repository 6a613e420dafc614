/*
 * Holds a file's text content, its name, its location and its source file.
 */
namespace Dravavik.Common.Models
{
    public class FileDetails
    {
        public string Content { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public string SourceFile { get; set; }
    }
}
