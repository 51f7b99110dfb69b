/*
 * One channel as shown in listings and selections: identity, price, logo sources, status strings
 * and selection flags. Two getters turn the ChannelLogo and ChannelLogoURL strings into
 * Xamarin.Forms image sources. Each returns null unless the text is an absolute http or https URI,
 * and each overwrites the shared public UriResult field as a side effect. IsChannelNotSelected is
 * derived from IsChannelSelected and cannot be set apart from it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Talvitec.Model
{
    public class ChannelDetail : SelectionDto
    {
        public int ChannelId { get; set; }
        public string ChannelName { get; set; }
        public string ChannelSmsCode { get; set; }
        /// <summary>
        /// UI Display - Product Listing page label Hide/Show
        /// </summary>
        public string DisplayChannelLogoName { get; set; }
        /// <summary>
        /// WebURL - Channel page Display
        /// </summary>
        public string ChannelLogoURL { get; set; }
        public string Date { get; set; }
        /// <summary>
        /// Channel Expired Date Label - Future Implementaion
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Channel Expired Date Label - Future Implementaion - IsConditionally Used
        /// </summary>
        public bool IsExpired { get; set; }
        public bool IsValid { get; set; }
        public string ChannelLogo { get; set; }
        /// <summary>
        /// An empty or null ChannelLogo gives null without parsing; "logo.png" is not absolute and
        /// gives null; an ftp URI parses but fails the scheme check and gives null.
        /// </summary>
        public ImageSource MemoryStreamChannelLogo
        {
            get
            {
                if (!string.IsNullOrEmpty(ChannelLogo))
                {
                    // TryCreate writes into the UriResult field, and on failure it sets the field
                    // to null, so reading this property changes UriResult.
                    if (Uri.TryCreate(ChannelLogo, UriKind.Absolute, out UriResult))
                    {
                        if (UriResult.Scheme == Uri.UriSchemeHttp || UriResult.Scheme == Uri.UriSchemeHttps)
                        {
                            // Builds a new Uri from the string rather than reusing the UriResult
                            // that was just parsed.
                            return ImageSource.FromUri(new Uri(ChannelLogo));
                        }
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Same checks as MemoryStreamChannelLogo, but applied to ChannelLogoURL; it also
        /// overwrites UriResult.
        /// </summary>
        public ImageSource MemoryStreamChannelLogoURL
        {
            get
            {
                if (!string.IsNullOrEmpty(ChannelLogoURL))
                {
                    if (Uri.TryCreate(ChannelLogoURL, UriKind.Absolute, out UriResult))
                    {
                        if (UriResult.Scheme == Uri.UriSchemeHttp || UriResult.Scheme == Uri.UriSchemeHttps)
                        {
                            return ImageSource.FromUri(new Uri(ChannelLogoURL));
                        }
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Shared by both logo getters; it holds the result of whichever one ran last.
        /// </summary>
        public Uri UriResult;
        public string ChannelCode { get; set; }
        public string ChennalSystemName { get; set; }
        /// <summary>
        /// Nullable float, so null means no price, which differs from 0.
        /// </summary>
        public float? ChannelPrice { get; set; }
        /// <summary>
        /// Prod - POID
        /// </summary>
        public string Poid { get; set; }
        public List<packsnameslist> PacksNamesList { get; set; }
        /// <summary>
        /// Live ChannelStatusCheck for From & To Date
        /// </summary>
        public string ChannelEnableStatus { get; set; }
        /// <summary>
        /// Live ChannelSelect for Unsubscribe
        /// </summary>
        public string ChannelSelectStatus { get; set; }

        /// <summary>
        /// Local - mobile ds - hidden hide/display icon
        /// </summary>
        public bool IsChannelUpdated { get; set; }
        public bool IsChannelSelected { get; set; }
        /// <summary>
        /// Always the opposite of IsChannelSelected; for example, a selected channel gives false.
        /// </summary>
        public bool IsChannelNotSelected
        {
            get
            {
                return IsChannelSelected == false;
            }
        }

        /// <summary>
        /// Only PacksNamesList is allocated; the image sources are worked out on each read.
        /// </summary>
        public ChannelDetail()
        {
            PacksNamesList = new List<packsnameslist>();
        }
    }
}
