namespace Nositel.Gameplay
{
    public enum VfxId
    {
        Infect,
        Death,
        Reproduce,
        AntibodiesKill
    }
}
