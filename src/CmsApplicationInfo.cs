namespace QuaraNo.Cms.Common
{
    /// <summary>
    /// What the application tells its parts about itself.
    /// </summary>
    public class CmsApplicationInfo
    {
        /// <summary>
        /// The folder under which the application keeps its own data, the caches among it.
        /// </summary>
        public string PrivateStoragePath { get; set; }
    }
}
