namespace Intel.Cpp.Misc
{
    /// <summary>
    /// Analysis level of a guided analysis run; the option /Qguide=N takes (int)level + 1.
    /// </summary>
    public enum GapLevel
    {
        Simple,
        Moderate,
        Maximum,
        Extreme
    }
}
