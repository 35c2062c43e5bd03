namespace Nositel.Upgrades
{
    public enum UpgradeApplyMode
    {
        Add,
        Multiply
    }
}
