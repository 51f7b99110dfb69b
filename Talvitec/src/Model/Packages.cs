/*
 * Models a package offered for subscription, together with its periods. Packages combines
 * subscription state with cart membership to derive which actions apply: add, renew or delete.
 * packsnameslist holds one period whose start and end text is parsed on every read and reformatted
 * for display; text in the wrong form throws a FormatException from DateTime.ParseExact.
 */
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace Talvitec.Model
{
    public class Packages : SelectionDto
    {
        public string PackageName { get; set; }
        public string PackageId { get; set; }
        public string ChannelCount { get; set; }
        public string baseprice { get; set; }
        /// <summary>
        /// Independent of the string PackageId above; the two hold separate values of different
        /// types.
        /// </summary>
        public int PackageID { get; set; }
        public int NetworkID { get; set; }
        public string NetworkName { get; set; }
        public string SMSCode { get; set; }
        public int NoofchannelCount { get; set; }
        public string Poid { get; set; }
        public double Price { get; set; }
        public string Month { get; set; } = "1 month";
        public List<packsnameslist> packsnameslist { get; set; }
        public List<string> Cycle { get; set; }
        public bool IsInSubscription { get; set; }
        public bool IsInCart { get; set; }
        public bool IsInUnsubscribeCart { get; set; }
        /// <summary>
        /// True only when the package is neither subscribed nor in the cart; once it is in the
        /// cart, both IsAdd and IsRenew are false.
        /// </summary>
        public bool IsAdd
        { get
            {
                
                if (!IsInSubscription && !IsInCart) 
                { 
                  return true; 
                }
                return false;
            }
         }
        /// <summary>
        /// True for a subscribed package that is not yet in the cart.
        /// </summary>
        public bool IsRenew
        {
            get
            {
                if (IsInSubscription && !IsInCart)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Reads the unsubscribe cart, not the regular cart: a subscribed package stays deletable
        /// until it is placed in the unsubscribe cart.
        /// </summary>
        public bool IsDelete
        {
            get
            {
                if (IsInSubscription && !IsInUnsubscribeCart)
                {
                    return true;
                }
                return false;
            }
        }
        public int Margin { get; set; }
        public Packages()
        {
            this.packsnameslist = new List<packsnameslist>();
            Cycle = new List<string>();
        }
        public string HDorSD { get; set; }
    }
    public class packsnameslist
    {
        public packsnameslist()
        { 
            Cycle = new List<string>();
        }
        public string PackageName { get; set; }
        public string startdate { get; set; }
        public string Enddate { get; set; }
        /// <summary>
        /// True only for the exact text "1"; null, "0" or " 1" give false.
        /// </summary>
        public bool flagdata { get { return Flag == "1"; } }
        public string Flag { get; set; }
        public List<string> Cycle { get; set; }

        /// <summary>
        /// Parsed on each read with d/M/yyyy and the invariant culture, so one- or two-digit day
        /// and month are accepted, day first. Null or empty returns DateTime's default value, whose
        /// year formats as 0001.
        /// </summary>
        public DateTime start
        {
            get
            {
                if (!string.IsNullOrEmpty(startdate))
                {
                    return DateTime.ParseExact(startdate, "d/M/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }
                return new DateTime();
            }
        }

        public DateTime end
        {
            get
            {
                if (!string.IsNullOrEmpty(Enddate))
                {
                    return DateTime.ParseExact(Enddate, "d/M/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }
                return new DateTime();
            }
        }

        /// <summary>
        /// Uses the current culture for the month abbreviation, since no culture is passed.
        /// </summary>
        public string startDateFormat
        {
            get
            {
                return start.ToString("dd-MMM");
            }
        }

        public string startYear
        {
            get
            {
                return start.ToString("yyyy");
            }
        }

        public string endDateFormat
        {
            get
            {
                return end.ToString("dd-MMM");
            }
        }

        public string endYear
        {
            get
            {
                return end.ToString("yyyy");
            }
        }
    }
}
