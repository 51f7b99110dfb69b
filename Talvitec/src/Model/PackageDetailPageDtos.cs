/*
 * Holds the binding models for a package detail page: itemsets describes one channel,
 * HeadingScroll one genre heading, and StackBindingContent groups both lists with a message and
 * two select-all flags.
 */
using System.Collections.Generic;

namespace Talvitec.Model
{
    class PackageDetailPageDtos
    {
    }

    public class itemsets
    {
        public string ImageUrl { get; set; }
        public Xamarin.Forms.ImageSource MemoryStreamImageUrl { get; set; }
        public string ChannelName { get; set; }
        public string Poid { get; set; }
        public bool IsChannelUpdated { get; set; }
        public bool IsChannelSelected { get; set; }
        /// <summary>
        /// Read-only and computed from IsDefaultChannel alone: true whenever the channel is not a
        /// default one.
        /// </summary>
        public bool IsChannelNotSelected
        {
            get
            {
                return !IsDefaultChannel;
            }
        }
        public bool IsDefaultChannel { get; set; }
    }

    public class HeadingScroll : SelectionDto
    {
        public string genreName { get; set; }
    }

    public class StackBindingContent
    {
        public List<itemsets> ChannelDetail { get; set; }
        public List<HeadingScroll> GenreDetail { get; set; }
        /// <summary>
        /// Defaults to an empty string, not null.
        /// </summary>
        public string Message { get; set; } = "";
        public bool SelectAllCheckbox { get; set; }
        public bool DeSelectAllCheckbox { get; set; }
        /// <summary>
        /// Both lists start empty, so bindings and Add calls work without null checks.
        /// </summary>
        public StackBindingContent()
        {
            this.ChannelDetail = new List<itemsets>();
            GenreDetail = new List<HeadingScroll>();
        }
    }
}
