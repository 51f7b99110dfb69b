using System.ComponentModel;

namespace Talvitec.Data
{
    /// <summary>
    /// Descriptions are readable labels. The numbers are independent of NotificationType and agree
    /// only at 5, BasePlan.
    /// </summary>
    public enum NotifyNavigationEnum
    {
        [Description("Recharge Page")]
        RechargePage = 1,
        [Description("Curate pack Page")]
        CuratePackPage = 2,
        [Description("Offers Page")]
        OffersPage = 3,
        [Description("Recharge Reminder")]
        RechargeReminder = 4,
        [Description("Base Plan")]
        BasePlan = 5,
        [Description("Subscribed packs")]
        SubscribedPacks = 6,
        [Description("Application Rating")]
        Rating = 7,
        [Description("Update")]
        Update = 8,
    }
}
