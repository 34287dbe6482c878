namespace Utils
{
    /// <summary>
    /// Class that handles placement ids for Unity Ads. Not used by ironSource, where placments are set up in iSA
    /// </summary>
    public static class AdPlacementIds
	{
        /// <summary>
        /// These values must match the placement ids configured for Unity Ads.
        /// </summary>
        public static string Default = "DefaultRewardedVideo";
        public static string ReturnCat = "ReturnCat";
    }
}
