using Xamarin.Forms;

namespace Talvitec.Common
{
    public class CustomEditor:Editor
    {
        /// <summary>
        /// An empty Editor subclass, so a platform renderer can target this type alone.
        /// </summary>
        public CustomEditor()
        {
        }
    }
}
