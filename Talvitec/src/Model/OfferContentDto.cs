/*
 * Wraps one offer, allocated new so data starts non-null, together with a flag named for having a
 * table.
 */
namespace Talvitec.Model
{
    public class OfferContentDto
    {
        public OffersListDto data { get; set; } = new OffersListDto();
        public bool IsHasTable { get; set; }
    }
}
