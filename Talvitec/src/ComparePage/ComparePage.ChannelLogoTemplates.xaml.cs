/*
 * Builds channel logo views for two package columns, each template creating a new 50 by 50 Image
 * whose Source is bound to MemoryStreamChannelLogo on its later binding context.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.ComparePage
{
    public partial class ComparePage : ContentPage
    {
        private sealed partial class ChannelLogoTemplates
        {
            internal sealed class FirstPackageLogoTemplate
            {
                internal object LoadDataTemplate()
                {
                    var logo = new Image
                    {
                        WidthRequest = 50d,
                        HeightRequest = 50d
                    };
                    // The path is resolved against the Image's BindingContext when one is
                    // assigned, so no logo shows before then.
                    logo.SetBinding(Image.SourceProperty, new Binding("MemoryStreamChannelLogo"));
                    return logo;
                }
            }

            internal sealed class SecondPackageLogoTemplate
            {
                /// <summary>
                /// Same as the first template, so size or binding changes must be made in both to
                /// keep the columns matching.
                /// </summary>
                internal object LoadDataTemplate()
                {
                    var logo = new Image
                    {
                        WidthRequest = 50d,
                        HeightRequest = 50d
                    };
                    logo.SetBinding(Image.SourceProperty, new Binding("MemoryStreamChannelLogo"));
                    return logo;
                }
            }
        }
    }
}
