namespace Torvatec.Core.F.Class
{
    using System;

    /// <summary>
    /// Class to use custom period date for the releasedate instead of the default AssemblyCopyright data from SharePoint.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyReleaseDateAttribute : Attribute
    {
        /// <summary>
        /// The release date
        /// </summary>
        private readonly string releaseDate;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyReleaseDateAttribute"/> class.
        /// </summary>
        public AssemblyReleaseDateAttribute() : this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyReleaseDateAttribute"/> class.
        /// </summary>
        /// <param name="releaseDate">The release date.</param>
        public AssemblyReleaseDateAttribute(string releaseDate)
        {
            // The value is kept exactly as given, with no date parsing, so any text is accepted;
            // the parameterless constructor stores an empty string.
            this.releaseDate = releaseDate;
        }

        /// <summary>
        /// Gets the release date.
        /// </summary>
        /// <value>The release date.</value>
        public string ReleaseDate
        {
            get { return this.releaseDate; }
        }
    }
}
