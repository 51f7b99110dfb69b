using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Talvitec.Resource;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace Talvitec.Common
{
    public class CommonFunctions
    {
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

        public static Boolean  VersionCheck(string ServerVersion) 
        {
            var versionInfo = DependencyService.Get<IAppVersionProvider>().AppVersion; // determines the current app's version number

            if (Convert.ToDouble(ServerVersion.Replace(".", "")) > Convert.ToDouble(versionInfo.Replace(".", "")))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
