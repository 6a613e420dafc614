/*
 * Plain settable settings record in which only Name starts non-null, as an empty string.
 */
using System.Xml.Serialization;

namespace Dravavik.Configuration.Models;

public class ASOptionSettings
{
    public int BitRate { get; set; }
    public string Encoding { get; set; }
    public string Name { get; set; } = string.Empty;
    public int SampleRate { get; set; }
}
