using Xamarin.Forms;

namespace Talvitec.Common
{
    public class KeyboardView : Grid
    {
        /// <summary>
        /// An empty Grid subclass, so a platform renderer can target this type alone.
        /// </summary>
        public KeyboardView()
        {
        }
    }
}
