using System.Resources;
using System.Reflection;
using Talvitec.Resource;
using System;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace Talvitec.Resource
{
    /// <summary>
    /// Text is the content property, so XAML can supply the resource key as element content as well
    /// as by attribute.
    /// </summary>
    [ContentProperty("Text")]
    /// <summary>
    /// Translate Extension
    /// </summary>
    /// <seealso cref="Xamarin.Forms.Xaml.IMarkupExtension" />
    public class TranslateExtension : IMarkupExtension
    {
        /// <summary>
        /// The resource identifier
        /// </summary>
        const string ResourceId = "Talvitec.Resource.Resources";

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text { get; set; }

        /// <summary>
        /// Provides the value.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns></returns>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A missing key in XAML yields null instead of a lookup.
            if (Text == null)
                return null;

            // A new ResourceManager is created on every use. It reads the same resources as the
            // one held by the service classes.
            var rm = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);

            // The lookup uses the current culture at the moment the XAML is loaded. Already-built
            // pages do not update if the culture changes later. An unknown key returns null.
            return rm.GetString(Text, System.Globalization.CultureInfo.CurrentCulture);
        }
    }
}
