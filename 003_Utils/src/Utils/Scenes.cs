namespace Utils
{
    /// <summary>
    /// Names of the scenes that can be loaded
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// These values must equal scene names in the build settings for LoadScene to find them.
        /// </summary>
        public static string ToyHome = "ToyHome";
        public static string Home = "Home";
    }
}
