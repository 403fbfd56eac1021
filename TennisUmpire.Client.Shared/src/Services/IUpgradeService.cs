/*
 * Reports, buys and restores upgrade levels and fetches prices.
 */
using System.Threading.Tasks;

namespace TennisUmpire.Client.Shared.Services
{
    public interface IUpgradeService
    {
        Task<UpgradeLevel> GetUpgradeLevelAsync(bool reset);

        Task BuyAsync(UpgradeLevel upgradeLevel, PaymentOption paymentOption);

        Task RestorePurchaseAsync();

        Task<UpgradePrices> GetPricesAsync();
    }

    /// <summary>
    /// Lifetime is 0, so it is the default PaymentOption.
    /// </summary>
    public enum PaymentOption
    {
        Lifetime = 0,
        Annual = 1,
        Monthly = 2,
    }
}
