/*
 * Describes a video AI server: its login settings, endpoint, id and video sources, with Clone
 * building a separate copy.
 */
using System;
using System.Collections.Generic;

namespace Dravavik.Common.Models
{
    public class VideoAIServerInfo
    {
        public bool AutoLogin { get; set; }
        public Credentials Credentials { get; set; }

        public EndPoint EndPoint { get; set; }

        public Guid Id { get; set; }

        public List<VideoSource> VideoSources { get; set; }

        /// <summary>
        /// Copies deeply by calling Clone on Credentials, EndPoint and each VideoSource. The
        /// sources keep their order, and a null VideoSources list throws when the foreach
        /// enumerates it.
        /// </summary>
        public VideoAIServerInfo Clone()
        {
            VideoAIServerInfo info = new VideoAIServerInfo()
            {
                AutoLogin = this.AutoLogin,
                Credentials = this.Credentials.Clone(),
                EndPoint = this.EndPoint.Clone(),
                Id = this.Id,
                VideoSources = new List<VideoSource>()
            };

            foreach (VideoSource item in this.VideoSources)
            {
                info.VideoSources.Add(item.Clone());
            }

            return info;
        }
    }
}
