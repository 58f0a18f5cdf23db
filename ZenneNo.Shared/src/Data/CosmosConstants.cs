namespace ZenneNo.Shared.Data
{
    public static class CosmosConstants
    {
        /// <summary>
        /// A licence policy's maximum with this value sets no limit.
        /// </summary>
        public const int NoLimitValue = -1;
    }
}
