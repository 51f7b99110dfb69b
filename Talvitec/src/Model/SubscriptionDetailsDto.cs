/*
 * Carries subscription items in a cascading one-to-many child list, started empty by the
 * constructor, alongside a separate SubscriptionListString field.
 */
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;

namespace Talvitec.Model
{
    public class SubscriptionDetailsDto:BaseOutputDto
    {
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<SubscriptionDetails> subscriptionlist { get; set; }

        public string SubscriptionListString { get; set; }
        public SubscriptionDetailsDto()
        {
            subscriptionlist = new List<SubscriptionDetails>();
        }
    }
}
