namespace ZenneNo.Shared
{
    /// <summary>
    /// The environments that lessons can use. Their list files hold the array of sets alone.
    /// </summary>
    public class AssetBundleCollection
    {
        public AssetBundleSet[] AssetBundleSets { get; set; } = new AssetBundleSet[0];
    }

    /// <summary>
    /// One environment: its config file and its asset bundle, both found under BaseUrl. A custom
    /// environment keeps its files in a folder named after CustomID.
    /// </summary>
    public class AssetBundleSet
    {
        public string DisplayName { get; set; }
        public string CustomID { get; set; }
        public string BaseUrl { get; set; }
        public string Config { get; set; }
        public string AssetBundle { get; set; }
    }
}
