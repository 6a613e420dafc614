/*
 * Lets HttpClient's formatting read text/plain and text/html bodies into a string and write a
 * string as a body. Both directions use the charset that the content headers select. Only the
 * string type is accepted either way.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text;

namespace Dravavik.Common.Helpers;

/// <summary>
/// Reads and writes plain text bodies as strings, for the server answers that are not JSON.
/// </summary>
public class TextMediaTypeFormatter : MediaTypeFormatter
{
    public TextMediaTypeFormatter()
    {
        SupportedMediaTypes.Add(new MediaTypeHeaderValue("text/plain"));
        SupportedMediaTypes.Add(new MediaTypeHeaderValue("text/html"));
        // SelectCharacterEncoding needs at least one supported encoding; BOM-less UTF-8 is used
        // when the headers name no charset the formatter supports.
        SupportedEncodings.Add(new UTF8Encoding(false));
    }

    public override bool CanReadType(Type type) => type == typeof(string);

    public override bool CanWriteType(Type type) => type == typeof(string);

    public override async Task<object> ReadFromStreamAsync(Type type, Stream readStream, HttpContent content, IFormatterLogger formatterLogger)
    {
        // By default the StreamReader disposes readStream when it is disposed.
        using var reader = new StreamReader(readStream, SelectCharacterEncoding(content?.Headers));
        return await reader.ReadToEndAsync();
    }

    public override async Task WriteToStreamAsync(Type type, object value, Stream writeStream, HttpContent content, TransportContext transportContext)
    {
        // A value that is not a string is written as an empty body.
        var bytes = SelectCharacterEncoding(content?.Headers).GetBytes(value as string ?? string.Empty);
        await writeStream.WriteAsync(bytes);
    }
}
