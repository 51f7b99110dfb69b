using System;
using System.ComponentModel;
using System.Reflection;

namespace Talvitec.Common
{
    public class Enums
    {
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
    }
}
