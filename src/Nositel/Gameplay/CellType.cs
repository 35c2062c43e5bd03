namespace Nositel.Gameplay
{
    public enum CellType
    {
        Healthy,
        Infected,
        Mutated,
        Dead
    }
}
