/*
 * Cart calculation result: a status from BaseOutputDto plus a list of CartCalculationDto rows,
 * where every figure is text.
 */
using System.Collections.Generic;

namespace Talvitec.Model
{
    public class CartCalculationOutputDto : BaseOutputDto
    {
        public List<CartCalculationDto> cartCalculations { get; set; }

        /// <summary>
        /// Allocated so that a result with no rows has Count 0.
        /// </summary>
        public CartCalculationOutputDto()
        {
            this.cartCalculations = new List<CartCalculationDto>();
        }
    }

    /// <summary>
    /// All amounts, including the GST percentage, are strings, so they must be parsed before any
    /// arithmetic.
    /// </summary>
    public class CartCalculationDto
    {
        public string PackagePrice { get; set; }
        public string NCF { get; set; }
        public string AmountPayable { get; set; }
        public string WalletBalance { get; set; }
        public string TotalPrice { get; set; }
        public string GSTPrice { get; set; }
        public string GSTPercentage { get; set; }
        public string GrandTotal { get; set; }
    }
}
