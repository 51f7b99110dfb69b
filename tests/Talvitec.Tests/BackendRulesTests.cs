// The rules the app's jobs rest on, through the app's own services against the servers' stand-in
// (stubs/Backend, started by stubs/with-backend.sh; accounts from stubs/Backend/data.json).
using System.Threading.Tasks;
using Talvitec.Services;
using Xunit;

// Preferences and App.Database are one store for the whole process, as on a phone.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talvitec.Tests
{
    public class BackendRulesTests
    {
        readonly LoginAPIServices login = new LoginAPIServices();

        [Fact]
        public async Task Login_BySmartcard_KeepsTheAccount()
        {
            var r = await login.LoginAync("1000000001", "01");
            Assert.True(r.PostStatus);
            Assert.Equal(("9000000001", "CR-1001", "0"), (r.CUST_RMN, r.CUST_CRID, r.CUST_STATUS));
            // The record is cached for the pages that read it back.
            Assert.Equal("9000000001", (await App.Database.GetLoginDetails()).CUST_RMN);
        }

        [Fact]
        public async Task Login_UnknownNumber_IsRefused()
        {
            var r = await login.LoginAync("9999999999", "02");
            Assert.False(r.PostStatus);
            Assert.NotEmpty(r.PostMessage);
        }
    }
}
