namespace Talvitec.Common
{
    public class Common
    {
        /// <summary>
        /// Pack flags of the login record (IsPackDisabled, IsChurnPack, IsMarketPack): 0 is not set.
        /// </summary>
        public enum ISPACKDISABLED
        {
            Disabled_False = 0
        }
    }
}
