namespace Nositel.Gameplay
{
    public enum DeathCause
    {
        Natural,
        Antibodies
    }
}
