using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Talvitec.Resource;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace Talvitec.Common
{
    /// <summary>
    /// Shared helpers; each platform service is looked up through DependencyService at the moment
    /// it is used.
    /// </summary>
    public class CommonFunctions
    {
        /// <summary>
        /// Failures are shown as a toast with the exception text and are never thrown to the
        /// caller.
        /// </summary>
        public void OpenPhoneDialer(string phoneNumber)
        {
            try
            {
                PhoneDialer.Open(phoneNumber);
            }
            catch (FeatureNotSupportedException ex)
            {
                // Phone Dialer is not supported on this device.
                DependencyService.Get<IMessage>().ToastMessage(ex.Message);
            }
            catch (Exception ex)
            {
                // Other error has occurred.
                DependencyService.Get<IMessage>().ToastMessage(ex.Message);
            }
        }

        /// <summary>
        /// Any exception from composing the email is caught here, so the caller's task always
        /// completes normally.
        /// </summary>
        public async Task SendEmail(List<string> recipients)
        {
            try
            {
                var message = new EmailMessage
                {
                    To = recipients,
                };
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                // Email is not supported on this device
            }
            catch (Exception)
            {
                // Some other exception occurred
            }
        }

        /// <summary>
        /// True only when the server version is strictly newer than the installed one; an equal
        /// version gives false.
        /// </summary>
        public static Boolean  VersionCheck(string ServerVersion) 
        {
            var versionInfo = DependencyService.Get<IAppVersionProvider>().AppVersion; // determines the current app's version number

            if (CompareVersions(ServerVersion, versionInfo) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Compares dot-separated whole numbers left to right and treats missing parts as zero, so
        /// "1.2" equals "1.2.0" and "1.10" is newer than "1.9". A part that is not a number,
        /// including the empty part in "1..2", makes Convert.ToInt64 throw FormatException.
        /// </summary>
        private static int CompareVersions(string first, string second)
        {
            var firstParts = first.Split('.');
            var secondParts = second.Split('.');
            for (int i = 0; i < Math.Max(firstParts.Length, secondParts.Length); i++)
            {
                long a = i < firstParts.Length ? Convert.ToInt64(firstParts[i]) : 0;
                long b = i < secondParts.Length ? Convert.ToInt64(secondParts[i]) : 0;
                if (a != b)
                {
                    return a.CompareTo(b);
                }
            }
            return 0;
        }
    }
}
