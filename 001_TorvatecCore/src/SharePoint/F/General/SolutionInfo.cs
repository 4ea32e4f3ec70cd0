using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;

namespace Torvatec.Core.SharePoint.F.General
{
    /// <summary>
    /// One instance is bound to one assembly and one resource namespace, both fixed at
    /// construction.
    /// </summary>
    public class SolutionInfo
    {
        protected Assembly targetAssembly;
        /// <summary>
        /// Resolves "&lt;namespace&gt;.Globals" inside the target assembly, so the namespace passed
        /// in must match how that resource was embedded.
        /// </summary>
        protected ResourceManager targetAssemblyResources;

        public SolutionInfo(Assembly targetAssembly, string targetNameSpace)
        {
            this.targetAssembly = targetAssembly;
            // Creating the ResourceManager loads nothing yet; a wrong namespace only shows up on
            // the first resource-based property read, when the lookup fails with
            // MissingManifestResourceException.
            targetAssemblyResources = new ResourceManager(targetNameSpace + ".Globals", this.targetAssembly);
        }

        public string IdentifierFull
        {
            // Returns only the simple assembly name, without version, culture or public key token,
            // unlike AssemblyFullName.
            get { return targetAssembly.GetName().Name; }
        }

        public string AssemblyFullName
        {
            // Returns the full display name, including version, culture and public key token.
            get { return targetAssembly.FullName; }
        }

        /// <summary>
        /// Lists only the assemblies this one references directly, not their own dependencies, in
        /// the order the manifest records them.
        /// </summary>
        public List<string> AssemblyDependencyFullName
        {
            get
            {
                // A new list is built on every read, so changing the returned list affects neither
                // later reads nor the assembly.
                List<string> returnValue = new List<string>();

                foreach (AssemblyName myName in targetAssembly.GetReferencedAssemblies())
                {
                    returnValue.Add(myName.FullName);
                }

                return returnValue;
            }
        }

        public string Title
        {
            get
            {
                // Get all Title attributes on this assembly
                object[] attributes = targetAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                // If there is at least one Title attribute
                if (attributes.Length > 0)
                {
                    // Select the first one
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // If it is not an empty string, return it
                    if (!string.IsNullOrEmpty(titleAttribute.Title))
                        return titleAttribute.Title;
                }
                // If there was no Title attribute, or if the Title attribute was empty, return an empty string
                return string.Empty;
            }
        }

        public string Description
        {
            get
            {
                // Get all Description attributes on this assembly
                object[] attributes = targetAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                // If there aren't any Description attributes, return an empty string
                if (attributes.Length > 0)
                {
                    // If there is a Description attribute, return its value
                    AssemblyDescriptionAttribute descriptionAttribute = (AssemblyDescriptionAttribute)attributes[0];
                    // An attribute that is present but empty is treated the same as a missing one.
                    if (!string.IsNullOrEmpty(descriptionAttribute.Description))
                        return descriptionAttribute.Description;
                }
                return string.Empty;
            }
        }

        public string CompanyName
        {
            get
            {
                // Get all Company attributes on this assembly
                object[] attributes = targetAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                // If there aren't any Company attributes, return an empty string
                if (attributes.Length > 0)
                {
                    // If there is a Company attribute, return its value
                    AssemblyCompanyAttribute companyAttribute = (AssemblyCompanyAttribute)attributes[0];
                    if (!string.IsNullOrEmpty(companyAttribute.Company))
                        return companyAttribute.Company;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the product attribute text; despite the name it has nothing to do with a .NET
        /// Type.
        /// </summary>
        public string Type
        {
            get
            {
                // Get all Product attributes on this assembly
                object[] attributes = targetAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                // If there aren't any Product attributes, return an empty string
                if (attributes.Length > 0)
                {
                    // If there is a Product attribute, return its value
                    AssemblyProductAttribute productAttribute = (AssemblyProductAttribute)attributes[0];
                    if (!string.IsNullOrEmpty(productAttribute.Product))
                        return productAttribute.Product;
                }
                return string.Empty;
            }
        }

        public string Copyright
        {
            get
            {
                // Get all Copyright attributes on this assembly
                object[] attributes = targetAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                // If there aren't any Copyright attributes, return an empty string
                if (attributes.Length > 0)
                {
                    // If there is a Copyright attribute, return its value
                    AssemblyCopyrightAttribute copyrightAttribute = (AssemblyCopyrightAttribute)attributes[0];
                    if (!string.IsNullOrEmpty(copyrightAttribute.Copyright))
                        return copyrightAttribute.Copyright;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the trademark attribute text, which is separate from the assembly name that
        /// IdentifierFull returns.
        /// </summary>
        public string Identifier
        {
            get
            {
                // Get all Trademark attributes on this assembly
                object[] attributes = targetAssembly.GetCustomAttributes(typeof(AssemblyTrademarkAttribute), false);
                // If there aren't any Trademark attributes, return an empty string
                if (attributes.Length > 0)
                {
                    // If there is a Trademark attribute, return its value
                    AssemblyTrademarkAttribute trademarkAttribute = (AssemblyTrademarkAttribute)attributes[0];
                    if (!string.IsNullOrEmpty(trademarkAttribute.Trademark))
                        return trademarkAttribute.Trademark;
                }
                return string.Empty;
            }
        }

        public string ProductCode
        {
            // Reads the "productCode" resource entry; the result is null when the resource set
            // exists but has no such key.
            get { return targetAssemblyResources.GetString("productCode"); }
        }

        public string AssemblyVersion
        {
            // Taken from the assembly identity, so it can differ from FileVersion, which comes
            // from a separate attribute.
            get { return targetAssembly.GetName().Version.ToString(); }
        }

        public string FileVersion
        {
            get
            {
                // Get all file version attributes on this assembly
                object[] attributes = targetAssembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                // If there aren't any file version attributes, return an empty string
                if (attributes.Length > 0)
                {
                    // If there is a file version attribute, return its value
                    AssemblyFileVersionAttribute fileVersionAttribute = (AssemblyFileVersionAttribute)attributes[0];
                    if (!string.IsNullOrEmpty(fileVersionAttribute.Version))
                        return fileVersionAttribute.Version;
                }
                return string.Empty;
            }
        }

        public string FileVersionRevision
        {
            get
            {
                string existing = FileVersion;
                string[] splitted = existing.Split(new char[] { '.' });
                if (splitted.Length == 4)
                    return splitted[3];
                else
                    return "9999";
            }
        }

        /// <summary>
        /// Returns the informational version exactly as written; it is free-form text and is not
        /// parsed here.
        /// </summary>
        public string ProductVersion
        {
            get
            {
                // Get all informational version attributes on this assembly
                object[] attributes = targetAssembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
                // If there aren't any informational version attributes, return an empty string
                if (attributes.Length > 0)
                {
                    // If there is an informational version attribute, return its value
                    AssemblyInformationalVersionAttribute informationalVersionAttribute = (AssemblyInformationalVersionAttribute)attributes[0];
                    if (!string.IsNullOrEmpty(informationalVersionAttribute.InformationalVersion))
                        return informationalVersionAttribute.InformationalVersion;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the "installScope" resource entry as raw text; nothing here checks its value.
        /// </summary>
        public string Scope
        {
            get { return targetAssemblyResources.GetString("installScope"); }
        }

        public string ProductUrl
        {
            get { return targetAssemblyResources.GetString("productUrl"); }
        }

        public string ProductHelpUrl
        {
            get { return targetAssemblyResources.GetString("productHelpUrl"); }
        }

        /// <summary>
        /// The property name differs from the resource key it reads, "productWelcomeUrl".
        /// </summary>
        public string ProductWelcomepUrl
        {
            get { return targetAssemblyResources.GetString("productWelcomeUrl"); }
        }

        /// <summary>
        /// Parses the resource text on every read; a missing entry makes the Guid constructor throw
        /// ArgumentNullException, and malformed text throws FormatException.
        /// </summary>
        public Guid SolutionsId
        {
            get { return new Guid(targetAssemblyResources.GetString("productSolutionId")); }
        }

        public Guid FeatureId
        {
            get { return new Guid(targetAssemblyResources.GetString("productFeatureId")); }
        }

        /// <summary>
        /// Returned as a plain string; nothing here checks that it is in version format.
        /// </summary>
        public string MinCoreLibraryVersion
        {
            get { return targetAssemblyResources.GetString("minCoreLibraryVersion") ; }
        }

    }

}
