/*
 * Event data holding one Post, which handlers can replace because the property has a public
 * setter.
 */
using System;
using Portable.Core.Models.Social;

namespace Client.Windows.Common.ContentService
{
    public class PostChangedEventArgs:EventArgs
    {
        public PostChangedEventArgs(Post post)
        {
            Post = post;
        }

        public Post Post { get; set; }
    }
}
