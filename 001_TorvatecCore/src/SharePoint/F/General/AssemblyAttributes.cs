using System;
using System.Globalization;
using System.Reflection;

namespace Torvatec.Core.SharePoint.F.General
{
	/// <summary>
	/// SharePoint Helpers for Assembly Readings
	/// </summary>
    public class AssemblyAttributes
    {
	    #region Assembly Attribute

        /// <summary>
        /// Determines the specific attribute that is needed
        /// </summary>
        public enum Attributes
        {
            /// <summary>
            /// Full Assembly Name
            /// </summary>
		    AssemblyFullname,
            /// <summary>
            /// Assembly Name
            /// </summary>
		    Assemblyname,
            /// <summary>
            /// Title of assembly
            /// </summary>
		    Title,
            /// <summary>
            /// Description of assembly
            /// </summary>
		    Description,
            /// <summary>
            /// Company name
            /// </summary>
		    Company,
            /// <summary>
            /// Product name
            /// </summary>
		    Product,
            /// <summary>
            /// Copyright symbol
            /// </summary>
		    Copyright,
            /// <summary>
            /// Trademark owner
            /// </summary>
		    Trademark,
            /// <summary>
            /// Assembly version attribute
            /// </summary>
		    AssemblyVersion,
            /// <summary>
            /// File version Number
            /// </summary>
		    AssemblyFileVersion,
            /// <summary>
            /// Product Version Number
            /// </summary>
		    AssemblyProductVersion,
            /// <summary>
            /// Release date of assembly
            /// </summary>
		    ReleaseDate,
            /// <summary>
            /// Runtime Version of assembly
            /// </summary>
		    RunTimeVersion
        }

	    /// <summary>
	    /// Gets the specificed attribute for the given Assembly
	    /// </summary>
	    /// <param name="attribute">Type-of attribute to retrieve</param>
	    /// <returns>Value for attribute</returns>
	    public static object Get(System.Reflection.Assembly fromAssembly, Attributes attribute)
	    {
            switch (attribute)
            {
                case Attributes.AssemblyFullname:
                    return fromAssembly.GetName().FullName;
                case Attributes.Assemblyname:
                    return fromAssembly.GetName().Name;
                case Attributes.Title:
                    // These branches index [0] without a guard, so an assembly missing the
                    // attribute throws IndexOutOfRangeException.
                    object[] titleAttributes = fromAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                    AssemblyTitleAttribute title = (AssemblyTitleAttribute)titleAttributes[0];
                    return title.Title;
                case Attributes.Description:
                    object[] descAttributes = fromAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                    AssemblyDescriptionAttribute description = (AssemblyDescriptionAttribute)descAttributes[0];
                    return description.Description;
                case Attributes.Company:
                    object[] companyAttributes = fromAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                    AssemblyCompanyAttribute company = (AssemblyCompanyAttribute)companyAttributes[0];
                    return company.Company;
                case Attributes.Product:
                    object[] productAttributes = fromAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                    AssemblyProductAttribute product = (AssemblyProductAttribute)productAttributes[0];
                    return product.Product;
                case Attributes.Copyright:
                    object[] copyrightAttributes = fromAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                    AssemblyCopyrightAttribute copyright = (AssemblyCopyrightAttribute)copyrightAttributes[0];
                    return copyright.Copyright;
                case Attributes.Trademark:
                    object[] trademarkAttributes = fromAssembly.GetCustomAttributes(typeof(AssemblyTrademarkAttribute), false);
                    AssemblyTrademarkAttribute trademark = (AssemblyTrademarkAttribute)trademarkAttributes[0];
                    return trademark.Trademark;
                case Attributes.AssemblyVersion:
                    return fromAssembly.GetName().Version;
                case Attributes.AssemblyFileVersion:
                    object[] fileVersionAttributes = fromAssembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                    AssemblyFileVersionAttribute fileversion = (AssemblyFileVersionAttribute)fileVersionAttributes[0];
                    return fileversion.Version;
                case Attributes.AssemblyProductVersion:
                    try
                    {
                        // Here a missing informational version gives an empty string instead of
                        // throwing.
                        object[] productVersionAttributes = fromAssembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
                        AssemblyInformationalVersionAttribute productVersion = (AssemblyInformationalVersionAttribute)productVersionAttributes[0];
                        return productVersion.InformationalVersion;
                    }
                    catch
                    {
                        return string.Empty;                                            
                    }
                case Attributes.ReleaseDate:
                    // The release date is parsed with Swiss German culture, so day comes first:
                    // "03.04.2014" is 3 April.
                    CultureInfo format = new CultureInfo("de-CH");
                    try
                    {
                        object[] releaseDateAttributes = fromAssembly.GetCustomAttributes(typeof(AssemblyReleaseDateAttribute), false);
                        AssemblyReleaseDateAttribute releaseDate = (AssemblyReleaseDateAttribute)releaseDateAttributes[0];
                        return DateTime.Parse(releaseDate.ReleaseDate, format);
                    }
                    catch
                    {
                        // DateTime.MaxValue is returned when the attribute is missing or cannot be
                        // parsed, so callers must treat it as "no date".
                        return DateTime.MaxValue;                                            
                    }
                case Attributes.RunTimeVersion:
                    return fromAssembly.ImageRuntimeVersion;
                default:
                    // Note that the return type differs by branch: Version for AssemblyVersion,
                    // DateTime for ReleaseDate, and strings otherwise.
                    return string.Empty;
            }
	    }
	    #endregion
    }

    /// <summary>
    /// Custom Attribute Release Date
    /// </summary>    
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyReleaseDateAttribute : Attribute
    {
	    #region ReleaseDate
	    private readonly string releaseDate;
	    /// <summary>
	    /// Gets the Release Date for Attribute
	    /// </summary>
	    public string ReleaseDate
        { get { return releaseDate; } }

        /// <summary>
        /// Override Default Constructor
        /// </summary>
        public AssemblyReleaseDateAttribute() : this(string.Empty)
        {        
        }
	    /// <summary>
	    /// Constructor for Custom Attribute
	    /// </summary>
	    /// <param name="releaseDate"></param>
	    public AssemblyReleaseDateAttribute(string releaseDate)
        {
            // The value is kept as a raw string; it is only parsed when AssemblyAttributes.Get
            // reads it.
            this.releaseDate = releaseDate;
        }
	    #endregion
    }
}
