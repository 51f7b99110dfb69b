/*
 * One cart row for display. It holds ids, price and month as text, flags that disable edit and
 * delete, the cycle choices both as lists and as strings, and a GST label chosen by IsBasepack.
 */
using System.Collections.Generic;

namespace Talvitec.Model
{
    public class CartDto
    {
        public int ID { get; set; }
        /// <summary>
        /// PackageId is a string here, while AddOnDetail.PackageId is an int.
        /// </summary>
        public string PackageId { get; set; }
        public string PackageName { get; set; }
        public string Month { get; set; }
        public string Price { get; set; }
        public string BasePrice { get; set; }
        public string Poid { get; set; }
        public bool IsDeleteDisabled { get; set; }
        public bool IsEditDisabled { get; set; }
        public bool IsBasepack { get; set; }
        public bool IsAlacarte { get; set; }
        public string CycleJsonString { get; set; }
        public string BasePackCycleJsonString { get; set; }
        /// <summary>
        /// There is no constructor, so Cycle and BasePackCycle stay null until they are assigned.
        /// </summary>
        public List<string> Cycle { get; set; }
        public List<ByMonthDetails> BasePackCycle { get; set; }
        public bool Isunsubscribe { get; set; }
        /// <summary>
        /// A base pack row shows "* GST + NCF Extra"; add-on and à-la-carte rows, where IsBasepack
        /// is false, show "* GST Extra".
        /// </summary>
        public string GstExtraLabel
        {
            get
            {
                if (IsBasepack)
                {
                    return "* GST + NCF Extra";
                }
                return "* GST Extra";
            }
        }
    }
}
