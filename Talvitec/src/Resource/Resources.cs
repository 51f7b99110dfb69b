using System.Reflection;
using System.Resources;

namespace Talvitec.Resource
{
    /// <summary>
    /// The app's strings (Resources.resx, embedded as "Talvitec.Resource.Resources").
    /// </summary>
    public class Resources
    {
        static ResourceManager resourceManager;

        /// <summary>
        /// The resource manager of Resources.resx.
        /// </summary>
        public static ResourceManager ResourceManager =>
            resourceManager ?? (resourceManager = new ResourceManager("Talvitec.Resource.Resources", typeof(Resources).GetTypeInfo().Assembly));
    }
}
