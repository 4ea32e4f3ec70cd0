/*
 * Assembly-level attribute that carries a release date as a plain string. The parameterless form
 * stores an empty string, and the value is never parsed here.
 */
namespace ALTEVEL.SharePoint.Core.AESolution
{
    using System;
    
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyReleaseDateAttribute : Attribute
    {
        private readonly string releaseDate;

        public string ReleaseDate { get { return releaseDate; } }

        public AssemblyReleaseDateAttribute()
            : this(string.Empty)
        {
        }

        public AssemblyReleaseDateAttribute(string releaseDate)
        {
            this.releaseDate = releaseDate;
        }
    }
}
