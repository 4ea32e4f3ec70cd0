namespace Torvatec.Core.SharePoint.F.FarmAdmin
{
    /// <summary>
    /// Result messages of the compatibility check
    /// </summary>
    public class SPAddResourceStrings
    {
        /// <summary>
        /// The installed version and edition are supported
        /// </summary>
        public const string CONSIsAllowed = "The installed SharePoint version and edition are supported.";

        /// <summary>
        /// The installed version and edition are not supported; {0} is the list of supported ones
        /// </summary>
        public const string CONSIsDenied = "The installed SharePoint version and edition are not supported. Supported: {0}";
    }
}
