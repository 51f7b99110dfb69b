using System;
using System.ComponentModel;
using System.Reflection;

namespace Talvitec.Common
{
    public class Enums
    {
        /// <summary>
        /// Returns the first [Description] text, or the member name when there is none. A value
        /// with no named member, e.g. (Cust_Type)5, makes GetField return null and throws
        /// NullReferenceException.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());

            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }
        public enum Cust_Type
        {
            [Description("0")]
            Active = 0,
            [Description("1")]
            InActive = 1
        }

        /// <summary>
        /// These descriptions are two-digit codes, so GetEnumDescription(LoginType.RMN) gives "02"
        /// while the cast (int) gives 2.
        /// </summary>
        public enum LoginType
        {
            [Description("01")]
            SMC = 1,
            [Description("02")]
            RMN = 2,
            [Description("03")]
            CR_ID = 3,

        }

        public enum PackChannelDetails
        {
            [Description("1")]
            Home = 1,
            [Description("2")]
            TalvitecCuratePackage = 2,
            [Description("3")]
            BroadcasterBouquets = 3,
            [Description("4")]
            BasePlan = 4
        }
        

        public enum ProductType
        {
            [Description("1")]
            SD = 1,
            [Description("2")]
            HD = 2
        }

        /// <summary>
        /// This enum has no descriptions, so GetEnumDescription returns the member name, e.g.
        /// "LowData".
        /// </summary>
        public enum NotificationType
        {
            NewData = 1,
            LowData = 2,
            Offer = 3,
            CapDetails = 4,
            BasePlan = 5,
            MyPlan = 6,
            NewRelease = 7,
            ForceUpdate = 8
        }

        /// <summary>
        /// InActive is CUST_STATUS "1"; Inactive is a pack flag (IsPackDisabled, IsChurnPack,
        /// IsMarketPack) of 0.
        /// </summary>
        public enum ProductStatus
        {
            Inactive = 0,
            InActive = 1
        }

        /// <summary>
        /// PackStatus of a base pack change: 0 cancel, 1 new pack, 2 free-to-air.
        /// </summary>
        public enum AddToCart
        {
            Cancel = 0,
            AddToCart = 1,
            AddToCartSwitch = 2
        }
    }
}
