using Xamarin.Forms;

namespace Talvitec.Common
{
    public class NoShiftEffect : RoutingEffect
    {
        /// <summary>
        /// This id must equal the ResolutionGroupName plus the ExportEffect name registered by the
        /// platform effect.
        /// </summary>
        public NoShiftEffect() : base("MyCompany.NoShiftEffect")
        {
        }
    }
}
