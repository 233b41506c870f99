namespace XLoader
{
    /// <summary>
    /// String helpers for the zone calculation.
    /// </summary>
    public static class StringExtensionMethods
    {
    }
}
