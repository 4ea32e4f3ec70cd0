/*
 * Reads descriptive data about one assembly. Names, versions and attribute values come through
 * reflection, and identifiers and links come from the assembly's Properties.Resources resource
 * set. The constructor stores the assembly and builds a ResourceManager for it, and each property
 * reads afresh on every access, with nothing cached. Attribute-based properties return the first
 * attribute's value, or an empty string when the attribute is missing or empty. Resource-based
 * properties return whatever ResourceManager.GetString yields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Resources;

namespace ALTEVEL.SharePoint.Core.AEUtilities
{
    /// <summary>Solution info class</summary>
    /// <remarks>2010</remarks>
    public class SolutionInfo
    {
        /// <summary>The main Assembly</summary>
        protected System.Reflection.Assembly targetAssembly;

        /// <summary>The assembly resources</summary>
        protected System.Resources.ResourceManager targetAssemblyResources;


        /// <summary>Create new object and initate with assembly</summary>
        /// <param name="targetAssembly">Target assembly</param>
        /// <param name="targetNameSpace">Target namespace of the resources</param>
        public SolutionInfo(Assembly targetAssembly, string targetNameSpace)
        {
            // The assembly is kept for all reflection reads; a null assembly fails already at the
            // ResourceManager construction below.
            this.targetAssembly = targetAssembly;
            // The base name is the namespace plus ".Properties.Resources", so namespace
            // "My.Solution" gives "My.Solution.Properties.Resources". No resource is read here, so
            // a wrong name only surfaces when a resource-based property is first read.
            this.targetAssemblyResources = new ResourceManager(targetNameSpace + ".Properties.Resources", this.targetAssembly);
        }

        /// <summary>Returns the solution identifier (name of the solution without file extension)</summary>
        public string IdentifierFull
        {
            // The simple name only, without the version, culture and public key token that
            // AssemblyFullName includes.
            get { return targetAssembly.GetName().Name; }
        }

        /// <summary>Returns the full name of the assembly</summary>
        public string AssemblyFullName
        {
            // The full display name, including version, culture and public key token.
            get { return targetAssembly.FullName; }
        }

        /// <summary>Returns the assembly dependencies as List of full name</summary>
        public List<string> AssemblyDependencyFullName
        {
            get
            {
                List<string> assemblyDependencies = new List<string>();

                // Lists the assemblies referenced in metadata, in full-name form, without loading
                // them.
                foreach (AssemblyName aN in targetAssembly.GetReferencedAssemblies())
                {
                    assemblyDependencies.Add(aN.FullName);
                }

                return assemblyDependencies;
            }
        }

        /// <summary> Returns the solution title, from Assembly informations</summary>
        public string Title
        {
            get
            {
                // Only the first AssemblyTitleAttribute is used; a missing attribute and an empty
                // title both give an empty string, never null.
                object[] attributes = targetAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);

                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];

                    if (!string.IsNullOrEmpty(titleAttribute.Title))
                    {
                        return titleAttribute.Title;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>Returns the solution description, from Assembly informations</summary>
        public string Description
        {
            get
            {
                object[] attributes = targetAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);

                if (attributes.Length > 0)
                {
                    AssemblyDescriptionAttribute descriptionAttribute = (AssemblyDescriptionAttribute)attributes[0];

                    if (!string.IsNullOrEmpty(descriptionAttribute.Description))
                    {
                        return descriptionAttribute.Description;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>Returns the solution owner company, from Assembly informations</summary>
        public string CompanyName
        {
            get
            {
                object[] attributes = targetAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);

                if (attributes.Length > 0)
                {
                    AssemblyCompanyAttribute companyNameAttribute = (AssemblyCompanyAttribute)attributes[0];

                    if (!string.IsNullOrEmpty(companyNameAttribute.Company))
                    {
                        return companyNameAttribute.Company;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>Returns the solution product name, from Assembly informations</summary>
        public string Type
        {
            get
            {
                object[] attributes = targetAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);

                // Returns the AssemblyProduct value, or empty when it is absent.
                if (attributes.Length > 0)
                {
                    AssemblyProductAttribute productAttribute = (AssemblyProductAttribute)attributes[0];

                    if (!string.IsNullOrEmpty(productAttribute.Product))
                    {
                        return productAttribute.Product;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>Returns the solution copyright, from Assembly informations</summary>
        public string Copyright
        {
            get
            {
                object[] attributes = targetAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);

                if (attributes.Length > 0)
                {
                    AssemblyCopyrightAttribute copyrightAttribute = (AssemblyCopyrightAttribute)attributes[0];

                    if (!string.IsNullOrEmpty(copyrightAttribute.Copyright))
                    {
                        return copyrightAttribute.Copyright;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>Returns the solution identifier, from Assembly informations</summary>
        public string Identifier
        {
            get
            {
                // Identifier comes from the AssemblyTrademark value, not from the assembly name
                // that IdentifierFull returns.
                object[] attributes = targetAssembly.GetCustomAttributes(typeof(AssemblyTrademarkAttribute), false);

                if (attributes.Length > 0)
                {
                    AssemblyTrademarkAttribute identifierAttribute = (AssemblyTrademarkAttribute)attributes[0];

                    if (!string.IsNullOrEmpty(identifierAttribute.Trademark))
                    {
                        return identifierAttribute.Trademark;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>Returns the solution product code, from Ressource informations</summary>
        public string ProductCode
        {
            get
            {
                // GetString looks up the key for the current UI culture, with fallback to the
                // neutral resources; a key absent from the resource set gives null.
                return targetAssemblyResources.GetString("ProductCode");
            }
        }

        /// <summary> Returns the Assembly version</summary>
        public string AssemblyVersion
        {
            get
            {
                // Version.ToString gives the dotted form of the identity version, which can differ
                // from FileVersion and ProductVersion.
                return targetAssembly.GetName().Version.ToString();
            }
        }

        /// <summary>Returns the File version, from Assembly informations</summary>
        public string FileVersion
        {
            get
            {
                object[] attributes = targetAssembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);

                if (attributes.Length > 0)
                {
                    AssemblyFileVersionAttribute assemblyFileVersionAttribute = (AssemblyFileVersionAttribute)attributes[0];

                    if (!string.IsNullOrEmpty(assemblyFileVersionAttribute.Version))
                    {
                        return assemblyFileVersionAttribute.Version;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>Returns the File version revision</summary>
        public string FileVersionRevision
        {
            get
            {
                string[] parts = FileVersion.Split('.');

                if (parts.Length == 4)
                {
                    return parts[3];
                }

                return "-";
            }
        }

        /// <summary>Returns the product version, from Assembly informations</summary>
        public string ProductVersion
        {
            get
            {
                // The informational version is a free-form string and is returned as it stands,
                // without parsing.
                object[] attributes = targetAssembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);

                if (attributes.Length > 0)
                {
                    AssemblyInformationalVersionAttribute assemblyInformationalVersionAttribute = (AssemblyInformationalVersionAttribute)attributes[0];

                    if (!string.IsNullOrEmpty(assemblyInformationalVersionAttribute.InformationalVersion))
                    {
                        return assemblyInformationalVersionAttribute.InformationalVersion;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>Returns the solution scope, from Ressource informations</summary>
        public string Scope
        {
            get
            {
                // Scope and the link properties below return the resource text unchanged, or null
                // when the key is absent.
                return targetAssemblyResources.GetString("Scope");
            }
        }

        /// <summary>Returns the solutions product or helppage url, from Ressource informations</summary>
        public string ProductUrl
        {
            get
            {
                // ProductUrl and ProductHelpUrl read different keys, ProductLink and
                // ProductHelpLink.
                return targetAssemblyResources.GetString("ProductLink");
            }
        }

        /// <summary>Returns the solutions product or helppage url, from Ressource informations</summary>
        public string ProductHelpUrl
        {
            get
            {
                return targetAssemblyResources.GetString("ProductHelpLink");
            }
        }

        /// <summary>Returns the solutions welcome page url, from Ressource informations</summary>
        public string ProductWelcomepUrl
        {
            get
            {
                return targetAssemblyResources.GetString("ProductWelcomeLink");
            }
        }

        /// <summary>Gets solutions Id, from Ressource informations</summary>
        public Guid SolutionsId
        {
            get
            {
                // new Guid throws ArgumentNullException when the key is missing and
                // FormatException when the text is not a GUID, so a resource set without
                // SolutionID fails here rather than returning Guid.Empty.
                return new Guid(targetAssemblyResources.GetString("SolutionID"));
            }
        }

        /// <summary>Gets Core-Feature-Id</summary>
        public Guid FeatureId
        {
            get
            {
                // Same parsing rules as SolutionsId, using the FeatureID key.
                return new Guid(targetAssemblyResources.GetString("FeatureID"));
            }
        }

        /// <summary>Gets minimal version of Torvatec-Core Library</summary>
        public string MinCoreLibraryVersion
        {
            get
            {
                // Returned as text; this class compares it against nothing.
                return targetAssemblyResources.GetString("MinCoreLibraryVersion");
            }
        }
    }
}
