namespace Torvatec.Core.SharePoint.F.Resources
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    public class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Torvatec.Core.SharePoint.F.Resources.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string CheckLicenseStatus {
            get {
                return ResourceManager.GetString("CheckLicenseStatus", resourceCulture);
            }
        }
        
        public static string CompatibilityError {
            get {
                return ResourceManager.GetString("CompatibilityError", resourceCulture);
            }
        }
        
        public static string CompatibilityPassed {
            get {
                return ResourceManager.GetString("CompatibilityPassed", resourceCulture);
            }
        }
        
        public static string CoreLibraryExceptionChecking {
            get {
                return ResourceManager.GetString("CoreLibraryExceptionChecking", resourceCulture);
            }
        }
        
        public static string CoreLibraryMissconfiguredRegistration {
            get {
                return ResourceManager.GetString("CoreLibraryMissconfiguredRegistration", resourceCulture);
            }
        }
        
        public static string CoreLibraryNotDeployed {
            get {
                return ResourceManager.GetString("CoreLibraryNotDeployed", resourceCulture);
            }
        }
        
        public static string CoreLibrarySuccessfullDeployed {
            get {
                return ResourceManager.GetString("CoreLibrarySuccessfullDeployed", resourceCulture);
            }
        }
        
        public static string CoreLibraryUpdateRequired {
            get {
                return ResourceManager.GetString("CoreLibraryUpdateRequired", resourceCulture);
            }
        }
        
        public static string DependencyExistsMessage {
            get {
                return ResourceManager.GetString("DependencyExistsMessage", resourceCulture);
            }
        }
        
        public static string EvaluationVersion {
            get {
                return ResourceManager.GetString("EvaluationVersion", resourceCulture);
            }
        }
        
        public static string InvalidLicenseKey {
            get {
                return ResourceManager.GetString("InvalidLicenseKey", resourceCulture);
            }
        }
        
        public static string LicenseCacheError {
            get {
                return ResourceManager.GetString("LicenseCacheError", resourceCulture);
            }
        }
        
        public static string LicenseCheckErrorGettingLicVersion {
            get {
                return ResourceManager.GetString("LicenseCheckErrorGettingLicVersion", resourceCulture);
            }
        }
        
        public static string LicenseCheckExpired {
            get {
                return ResourceManager.GetString("LicenseCheckExpired", resourceCulture);
            }
        }
        
        public static string LicenseCheckInvalidBaseRegistration {
            get {
                return ResourceManager.GetString("LicenseCheckInvalidBaseRegistration", resourceCulture);
            }
        }
        
        public static string LicenseCheckInvalidLicenseKey {
            get {
                return ResourceManager.GetString("LicenseCheckInvalidLicenseKey", resourceCulture);
            }
        }
        
        public static string LicenseCheckInvalidLicenseRegistration {
            get {
                return ResourceManager.GetString("LicenseCheckInvalidLicenseRegistration", resourceCulture);
            }
        }
        
        public static string LicenseCheckKeyVersionUnknown {
            get {
                return ResourceManager.GetString("LicenseCheckKeyVersionUnknown", resourceCulture);
            }
        }
        
        public static string LicenseCheckLicenseMode {
            get {
                return ResourceManager.GetString("LicenseCheckLicenseMode", resourceCulture);
            }
        }
        
        public static string LicenseCheckLicenseType {
            get {
                return ResourceManager.GetString("LicenseCheckLicenseType", resourceCulture);
            }
        }
        
        public static string LicenseCheckStageMissing {
            get {
                return ResourceManager.GetString("LicenseCheckStageMissing", resourceCulture);
            }
        }
        
        public static string LicenseCheckTrialExpired {
            get {
                return ResourceManager.GetString("LicenseCheckTrialExpired", resourceCulture);
            }
        }
        
        public static string LicenseCheckUpgradeProtectionExprired {
            get {
                return ResourceManager.GetString("LicenseCheckUpgradeProtectionExprired", resourceCulture);
            }
        }
        
        public static string LicenseCheckWebfrontEndServerUnsufficient {
            get {
                return ResourceManager.GetString("LicenseCheckWebfrontEndServerUnsufficient", resourceCulture);
            }
        }
        
        public static string LicenseCheckWrongKeyProductCode {
            get {
                return ResourceManager.GetString("LicenseCheckWrongKeyProductCode", resourceCulture);
            }
        }
        
        public static string LicenseCheckWrongKeyVersion {
            get {
                return ResourceManager.GetString("LicenseCheckWrongKeyVersion", resourceCulture);
            }
        }
        
        public static string LicenseCheckWrongLicensePlatformVersion {
            get {
                return ResourceManager.GetString("LicenseCheckWrongLicensePlatformVersion", resourceCulture);
            }
        }
        
        public static string LicenseCheckWrongLicenseProductVersion {
            get {
                return ResourceManager.GetString("LicenseCheckWrongLicenseProductVersion", resourceCulture);
            }
        }
        
        public static string LicensedFrontEndServers {
            get {
                return ResourceManager.GetString("LicensedFrontEndServers", resourceCulture);
            }
        }
        
        public static string LicenseKeyNotAvailable {
            get {
                return ResourceManager.GetString("LicenseKeyNotAvailable", resourceCulture);
            }
        }
        
        public static string LicenseSourceDescriptionFarm {
            get {
                return ResourceManager.GetString("LicenseSourceDescriptionFarm", resourceCulture);
            }
        }
        
        public static string LicenseSourceNoInfo {
            get {
                return ResourceManager.GetString("LicenseSourceNoInfo", resourceCulture);
            }
        }
        
        public static string ProtectionDLLDenied {
            get {
                return ResourceManager.GetString("ProtectionDLLDenied", resourceCulture);
            }
        }
        
        public static string TrialDaysleft {
            get {
                return ResourceManager.GetString("TrialDaysleft", resourceCulture);
            }
        }
        
        public static string TrialExpired {
            get {
                return ResourceManager.GetString("TrialExpired", resourceCulture);
            }
        }
        
        public static string UsingFrontEndServers {
            get {
                return ResourceManager.GetString("UsingFrontEndServers", resourceCulture);
            }
        }
    }
}
