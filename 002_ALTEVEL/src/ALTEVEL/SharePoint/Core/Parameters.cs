namespace ALTEVEL.SharePoint.Core
{
    /// <summary>
    /// project settings
    /// </summary>
    public class Parameters
    {
        /// <summary>
        /// Assemble internal name
        /// </summary>
        public const string AssemblyName = "Torvatec.WebPart.AEME.F";

        /// <summary>
        /// Namespace default root name
        /// </summary>
        public const string NameSpaceDefault = "Torvatec.WebPart.AEME.F";
    }
}
