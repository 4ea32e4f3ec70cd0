/*
 * Internal assembly attribute that holds a release date string. The parameterless constructor
 * stores an empty string, and only code inside the assembly can read ReleaseDate.
 */
namespace Torvatec.WebPart.Aeme.F.Class.Base
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly)]
    internal class AEBaseAssemblyReleaseDateAttribute : Attribute
    {
        private readonly string releaseDate;

        internal string ReleaseDate { get { return releaseDate; } }

        internal AEBaseAssemblyReleaseDateAttribute()
            : this(string.Empty)
        {
        }

        internal AEBaseAssemblyReleaseDateAttribute(string releaseDate)
        {
            this.releaseDate = releaseDate;
        }
    }
}
