using Android.App;
using Android.Content.PM;
using Talvitec.Common;

namespace Talvitec.Droid.Services
{
    /// <summary>
    /// Reads versionName from the installed package on every get of AppVersion.
    /// </summary>
    public class AppVersionProvider : IAppVersionProvider
    {
        /// <summary>The manifest's versionName, e.g. "1.0".</summary>
        public string AppVersion => Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, PackageInfoFlags.None).VersionName;
    }
}
