namespace Torvatec.Core.SharePoint.F.FarmAdmin
{
    using System.Collections.Generic;

    using Torvatec.Core.F.Class;

    using System;
    using System.Xml;
    using System.Xml.Linq;
    using System.IO;

    /// <summary>
    /// Class for checking enviroment compatibility
    /// </summary>
    public class Compatibility
    {
        /// <summary>
        /// The is compatible flag
        /// </summary>
        protected bool isCompatible;

        /// <summary>
        /// The build configuration member
        /// </summary>
        protected string buildConfig = string.Empty;

        /// <summary>
        /// The installed SP version
        /// </summary>
        protected string installedSPVersion = string.Empty;

        /// <summary>
        /// The installed SP edition
        /// </summary>
        protected string installedSPEdition = string.Empty;

        /// <summary>
        /// The list of all found compatibilities for the package that will be compatible
        /// </summary>
        protected List<string> allCompatibilites = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Compatibility"/> class.
        /// </summary>
        /// <param name="buildConfiguration">The build configuration.</param>
        /// <param name="xmlCompatibility">The XML compatibility.</param>
        public Compatibility(string buildConfiguration, string xmlCompatibility)
        {
            this.buildConfig = buildConfiguration;
            // The installed version and edition are read once here; all later comparisons in
            // setCompatibility use these cached strings.
            this.installedSPVersion = Convert.ToString(Torvatec.Core.SharePoint.F.FarmAdmin.SPVersion.ProductVersionLong);
            this.installedSPEdition = Convert.ToString(Torvatec.Core.SharePoint.F.FarmAdmin.SPVersion.GetInstalledEdition());
            string message = string.Format("Installed SP Version: {0}, Installed SP Edition: {1}", installedSPVersion, installedSPEdition);

            // Written through DiagnosticsLogService, so these entries go to its own area and not
            // to the AEBaseLog area.
            DiagnosticsLogService.WriteInfo("Compatibility()", message);
                
            // Read the XML to identify the setup files for the version of SharePoint that has been installed.
            Byte[] compatibilityInfo = System.Text.UTF8Encoding.UTF8.GetBytes(xmlCompatibility);
            using (var memoryStream = new System.IO.MemoryStream(compatibilityInfo))
            {
                var textReader = new XmlTextReader(memoryStream);
                // With the resolver cleared, no external DTD or entity referenced by the
                // compatibility text is fetched while it is parsed.
                textReader.XmlResolver = null;
                // The input must be well-formed XML with a single root; otherwise the load throws
                // and the constructor fails before any check is made.
                var doc = XElement.Load(textReader);
                this.setCompatibility(doc);
            }
        }

        /// <summary>
        /// Gets a value indicating whether ne is compatible.
        /// </summary>
        /// <value><c>true</c> if this instance is compatible; otherwise, <c>false</c>.</value>
        public bool IsCompatible
        {
            get
            {
                return this.isCompatible;
            }
        }

        /// <summary>
        /// Gets the build config the compatibilty is checked for
        /// </summary>
        public string BuildConfig
        {
            get
            {
                return this.buildConfig;
            }
        }

        /// <summary>
        /// Gets the installed SP server version
        /// </summary>
        public string InstalledSPVersion
        {
            get
            {
                return this.installedSPVersion;
            }
        }

        /// <summary>
        /// Gets the installed SP server edition
        /// </summary>
        public string InstalledSPEdition
        {
            get
            {
                return this.installedSPEdition;
            }
        }

        /// <summary>
        /// Gets the compatibilities the package is checked for
        /// </summary>
        public List<string> AllCompatibilites
        {
            get
            {
                return this.allCompatibilites;
            }
        }

        /// <summary>
        /// Load the XML and process the elements assigning XML group to a string.
        /// </summary>
        /// <param name="doc">A XML Document loaded from the passed setup file.</param>
        private void setCompatibility(XElement doc)
        {
            // Every SupportedVersions element at any depth is examined, and matches from several
            // groups all add to the allowed list.
            foreach (XElement element in doc.Descendants("SupportedVersions"))
            {
                // Both attributes are required; if either is missing, .Value is read from null and
                // the whole check throws.
                string compatibleGroup = element.Attribute("SupportedGroup").Value;
                string compatibleConfig = element.Attribute("SupportedConfig").Value;
                DiagnosticsLogService.WriteInfo("AnalysedConfig", string.Format("Found Compatibility group {0} for {1}", compatibleGroup, compatibleConfig));
                // Only groups built for the current build configuration count. An empty
                // buildConfig matches only an element whose SupportedConfig is also empty.
                if (compatibleConfig == this.BuildConfig)
                {
                    // Descendants also includes nested grandchildren, so any element at any depth
                    // with the value "supported" counts as an edition.
                    foreach (XElement edition in element.Descendants())
                    {
                        DiagnosticsLogService.WriteInfo("versionInfo.Name", string.Format("versionInfo.Name: {0} - versionInfo.Value: {1}", edition.Name.ToString(), edition.Value));
                        // The value test ignores case, but the edition and version comparisons
                        // below are exact and case-sensitive.
                        if (edition.Value.ToLower() == "supported")
                        {
                            string name = Convert.ToString(edition.Name);
                            // For example, group "15.0" with an element named Enterprise gives the
                            // entry "15.0 Enterprise" for the denial message.
                            string allowed = string.Format("{0} {1}", compatibleGroup, name);
                            DiagnosticsLogService.WriteInfo("WriteLine", allowed);
                            this.allCompatibilites.Add(allowed);
                            if (name == this.InstalledSPEdition && compatibleGroup == this.InstalledSPVersion)
                            {
                                // The flag is never reset to false, so a single match anywhere is
                                // enough even if other groups are not supported.
                                this.isCompatible = true;
                            }
                        }
                    }
                }
            }

            DiagnosticsLogService.WriteInfo("IsCompatible", this.isCompatible.ToString());
        }

        /// <summary>
        /// Gets the result message and summarizes all checked compatibilities that match the passed build configuration
        /// </summary>
        /// <returns>Returns the summary as string.</returns>
        public string GetResultMessage()
        {
            if (this.isCompatible)
            {
                DiagnosticsLogService.WriteInfo("IsAllowed", SPAddResourceStrings.CONSIsAllowed);
                // The string is passed through Format with no arguments, so any literal braces in
                // it would make this throw.
                return string.Format(SPAddResourceStrings.CONSIsAllowed);
            }
            else
            {
                string compatibilities = string.Empty;
                for (int i = 0; i < this.AllCompatibilites.Count; i++)
                {
                    // Every entry is followed by "; ", so a non-empty list keeps a trailing
                    // separator; an empty list inserts nothing into the denial text.
                    compatibilities += string.Format("{0}; ", this.AllCompatibilites[i]);
                    DiagnosticsLogService.WriteInfo("AllAllowedResources", string.Format("- {0}", this.AllCompatibilites[i]));
                }

                DiagnosticsLogService.WriteInfo("IsDenied", string.Format(SPAddResourceStrings.CONSIsDenied, compatibilities));
                return string.Format(SPAddResourceStrings.CONSIsDenied, compatibilities);
            }
        }
    }
}
