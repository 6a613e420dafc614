/*
 * Update payload for an audio resource's id, name, encoder order, visibility and shortcut number;
 * the shortcut number is nullable, so it can be left unset.
 */
using System;
namespace Dravavik.Configuration.Models
{
    public class UpdateAudioPropParam
    {
        public Guid Id { get; set; }
        public string EncoderOrder { get; set; }
        public string Name { get; set; }
        public bool Visible { get; set; }
        public long? ShortcutNumber { get; set; }
    }
}
