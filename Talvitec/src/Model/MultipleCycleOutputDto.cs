/*
 * List of month-price options; the constructor allocates monthList. Each MonthPriceDto holds month
 * and price as text, plus flags named for the rupee symbol and price visibility.
 */
using System.Collections.Generic;

namespace Talvitec.Model
{
    public class MultipleCycleOutputDto
    {
        public List<MonthPriceDto> monthList { get; set; }

        public MultipleCycleOutputDto()
        {
            this.monthList = new List<MonthPriceDto>();
        }
    }

    public class MonthPriceDto
    {
        public string Month { get; set; }
        public string Price { get; set; }
        public bool RupeeSymbol { get; set; }
        public bool PriceVisibility { get; set; }
    }
}
