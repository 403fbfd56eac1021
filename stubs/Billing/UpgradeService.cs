// Stand-in for the app store's in-app billing, which is not rebuilt here: nothing is ever bought, so
// the level stays None. Only a test's own call to SetUpgradeLevel changes it.
using System.Threading.Tasks;
using TennisUmpire.Client.Shared.Services;

namespace Billing
{
    public class UpgradeService : IUpgradeService
    {
        private UpgradeLevel _level = UpgradeLevel.None;

        public Task<UpgradeLevel> GetUpgradeLevelAsync(bool reset)
        {
            return Task.FromResult(_level);
        }

        public Task BuyAsync(UpgradeLevel upgradeLevel, PaymentOption paymentOption)
        {
            return Task.CompletedTask;
        }

        public Task RestorePurchaseAsync()
        {
            return Task.CompletedTask;
        }

        public Task<UpgradePrices> GetPricesAsync()
        {
            return Task.FromResult(new UpgradePrices());
        }

        /// <summary>
        /// For tests only: the level a purchase would have brought.
        /// </summary>
        public void SetUpgradeLevel(UpgradeLevel level)
        {
            _level = level;
        }
    }
}
