/*
 * Home screen result with recommended packs and month details; neither list is allocated, so both
 * are null until set.
 */
using System.Collections.Generic;

namespace Talvitec.Model
{
    public class HomeOutputDto : BaseOutputDto
    {
        public List<Recommendedpack> Recommendedpack { get; set; }
        public List<ByMonthDetails> monthDetails { get; set; }
    }

}
