using System.Linq;
using TelreVo.Common;
using Xunit;

namespace Enterprise.Tests
{
    public class ReceiveJobTests : IClassFixture<SyncEnvironment>
    {
        private readonly SyncEnvironment env;

        public ReceiveJobTests(SyncEnvironment env)
        {
            this.env = env;
            SyncEnvironment.NewDatabase();
        }

        [Fact]
        public void VatRatesAreSaved()
        {
            var response = env.Sync.ReceiveVatRateList(2, env.Token, env.Url, SyncEnvironment.Header, SyncEnvironment.Prefix);

            Assert.True(response.Status);
            using (var db = new BaseDA())
                Assert.Equal(env.Server.Collection("vat_rates").Select(v => (int)v["vatRateId"]).OrderBy(i => i), db.PTDB.VatRate.Select(v => v.VatRateId).OrderBy(i => i).ToList());
        }
    }
}
