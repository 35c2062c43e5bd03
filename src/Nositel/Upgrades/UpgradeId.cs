namespace Nositel.Upgrades
{
    public enum UpgradeId
    {
        CarrierControl,
        InfectionLifetime,
        MutationChance,
        AntibodiesWeakness,
        BiomassGain,
        StartBiomass
    }
}
