namespace ZenneNo.Shared.Utilities
{
    /// <summary>
    /// Shared helpers of the launcher's parts; the launcher names this class through an alias.
    /// </summary>
    public static class Utilities
    {
    }
}
