using Talvitec.Resource;
using System;
using Xamarin.Forms;

namespace Talvitec.Common
{
    public class ProgressBarLoader
    {
        /// <summary>
        /// Each call needs a matching SetBusyStateOff, or the loader stays on screen.
        /// </summary>
        public static void SetBusyStateOn(string message = "Loading")
        {
            DependencyService.Get<IProgress>().LoadProgress(message);
        }

        public static void SetBusyStateOff()
        {
            DependencyService.Get<IProgress>().StopProgress();
        }
    }

    /// <summary>
    /// Instance form of the same calls; SetBusyStateOn passes no message, so the IProgress default
    /// applies.
    /// </summary>
    class ProgressClass
    {
        public void SetBusyStateOn()
        {
            DependencyService.Get<IProgress>().LoadProgress();
        }

        public void setBusyStateOff()
        {
            DependencyService.Get<IProgress>().StopProgress();
        }
    }
}
