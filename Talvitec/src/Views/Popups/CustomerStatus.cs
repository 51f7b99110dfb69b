namespace Talvitec.Views.Popups
{
    /// <summary>
    /// Customer status as sent in CUST_STATUS; "1" is inactive.
    /// </summary>
    public enum CustomerStatus
    {
        InActive = 1
    }
}
