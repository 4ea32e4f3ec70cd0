namespace Torvatec.Core.SharePoint.F.Resources
{
    /// <summary>
    /// Fixed messages of the library
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Logged when the SharePoint InstalledProducts registry key cannot be read
        /// </summary>
        public const string MSG_ERROR_REGKEY_COULDNOT_BE_FOUND = "The SharePoint InstalledProducts registry key could not be found or read.";
    }
}
