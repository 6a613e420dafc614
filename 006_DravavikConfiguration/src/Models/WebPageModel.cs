/*
 * Web page resource fields. AllowedContent is a nullable list, and RefreshInterval and
 * ShortcutNumber are carried as text.
 */
using Newtonsoft.Json;

namespace Dravavik.Configuration.Models;

public class WebPageModel
{
	public List<string>? AllowedContent { get; set; }
	public string Description { get; set; }
	public Guid Id { get; set; }
	public string Name { get; set; }
	public string RefreshInterval { get; set; }
	public string ShortcutNumber { get; set; }
	public string UrlLink { get; set; }
	public bool Visible { get; set; }
}
