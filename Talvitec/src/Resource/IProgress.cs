using System;

namespace Talvitec.Resource
{
    public interface IProgress
    {
        /// <summary>
        /// The default title "Loading" is the same as the ProgressBarLoader default.
        /// </summary>
        void LoadProgress(string title = "Loading");
        void StopProgress();
    }
}
