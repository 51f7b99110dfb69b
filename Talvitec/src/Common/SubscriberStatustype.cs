namespace Talvitec.Common
{
    /// <summary>
    /// CUST_STATUS of the login record. "1" with no pack flag set is the subscriber MainPage sends to
    /// the pack choice (TalviTecCuartePacks); back from there returns that subscriber to MainPage.
    /// </summary>
    public enum SubscriberStatustype
    {
        Permanent_Active = 1
    }
}
