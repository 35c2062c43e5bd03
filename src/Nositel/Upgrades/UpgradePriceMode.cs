namespace Nositel.Upgrades
{
    /// <summary>
    /// How UpgradeShop.GetPrice raises a price with the owned tier.
    /// </summary>
    public enum UpgradePriceMode
    {
        Linear,
        DoubleEachTier
    }
}
