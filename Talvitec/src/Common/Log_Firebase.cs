using Firebase.Database;
using Firebase.Database.Query;
using Talvitec.Model;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Talvitec.Common
{
    public class Log_Firebase
    {
        FirebaseClient firebase = new FirebaseClient("https://app-log.dthprovider.example/");

        #region Insert Data
        /// <summary>
        /// Sends nothing unless EnableLog is true; any failure is caught so logging never throws to
        /// the caller.
        /// </summary>
        public async Task AddLog(LogDto log)
        {
            try
            {
                // The default is false, so nothing is logged until GetRemoteConfig has stored
                // true.
                if (Preferences.Get("EnableLog", false))
                {
                    // The path nests year, month, day, hour range and minute, e.g. 14:37 goes
                    // under "14:00_14:59" and then "14:37". PostAsync adds a generated key, so
                    // several entries in the same minute do not overwrite each other.
                    var dinoItem = await firebase
                     .Child("Talvitec_Log")
                     .Child(DateTime.Now.ToString("yyyy"))
                     .Child(DateTime.Now.ToString("MMMM_yyyy"))
                     .Child(DateTime.Now.ToString("dd_MMMM"))
                     .Child(DateTime.Now.ToString("HH:00_HH:59"))
                     .Child(DateTime.Now.ToString("HH:mm"))
                     .PostAsync<LogDto>(log);
                }
            }
            catch
            {

            }
        }

        public async Task AddExceptionLog(Exception log)
        {
            try
            {
                if (Preferences.Get("EnableLog", false))
                {
                    var dinoItem = await firebase
                     .Child("Talvitec_Exception_Log")
                     .Child(DateTime.Now.ToString("yyyy"))
                     .Child(DateTime.Now.ToString("MMMM_yyyy"))
                     .Child(DateTime.Now.ToString("dd_MMMM"))
                     .Child(DateTime.Now.ToString("HH:00_HH:59"))
                     .Child(DateTime.Now.ToString("HH:mm"))
                     .PostAsync<Exception>(log);
                }
            }
            catch
            {

            }
        }
        #endregion
        #region Get Remote Config 
        public async Task GetRemoteConfig()
        {
            try
            {
                var res = await firebase.Child("Talvitec_RemoteConfig").OnceSingleAsync<RemoteConfig>();
                // Only a non-null result changes EnableLog; a failed read keeps the last stored
                // setting.
                if (res != null)
                {
                    Preferences.Set("EnableLog", res.IsEnableLog);
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

    }
}
