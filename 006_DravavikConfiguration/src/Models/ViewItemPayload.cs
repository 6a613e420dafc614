/*
 * Payload for a view and the response to its creation. ShortcutNumber is typed object, so it
 * accepts a number, text or null alike.
 */
using System;
using Dravavik.Common.Models;

namespace Dravavik.Configuration.Models
{
	public class ViewItemPayload
	{
		public string Description { get; set; }
		public Guid Id { get; set; }
		public Guid LayoutId { get; set; }
		public string Name { get; set; }
		public object ShortcutNumber { get; set; }
		public ViewItem[] ViewItems { get; set; }
		public bool Visible { get; set; }
	}
    /// <summary>
    /// ApiResponse for View creation
    /// </summary>
    public class ViewItemCreateResponse
    {
        public Guid Id { get; set; }
    }
}
