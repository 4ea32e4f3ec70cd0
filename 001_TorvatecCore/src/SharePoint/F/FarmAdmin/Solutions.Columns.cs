namespace Torvatec.Core.SharePoint.F.FarmAdmin
{
    public partial class Solutions
    {
        /// <summary>
        /// Column names of the solutions view; each is a plain name, usable in sort and row filters
        /// </summary>
        public const string SolutionIDKey = "SolutionIDKey";
        public const string SolutionStateKey = "SolutionStateKey";
        public const string SolutionState = "SolutionState";
        public const string SolutionDisplayName = "SolutionDisplayName";
        public const string SolutionRegistration = "SolutionRegistration";
        public const string SolutionVersion = "SolutionVersion";
        public const string SolutionAssembly = "SolutionAssembly";
        public const string SolutionLicenseKey = "SolutionLicenseKey";
        public const string SolutionInstallDate = "SolutionInstallDate";
        public const string SolutionInstallCheck = "SolutionInstallCheck";
    }
}
