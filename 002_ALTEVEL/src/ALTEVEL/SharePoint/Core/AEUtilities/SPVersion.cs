using System.Collections.Generic;
using Microsoft.Win32;
using Microsoft.SharePoint.Administration;
using System.Collections;
using System;

namespace ALTEVEL.SharePoint.Core.AEUtilities
{
    /// <summary>
    /// Permet d'identifier la version installée de SharePoint
    /// en effectuant une requete de registre sur les GUID
    /// d'installation du produit
    /// </summary>
    public class SPVersion
    {
        #region | Enum |

        /// <summary>
        /// Les versions connues de SharePoint
        /// </summary>
        public enum Editions
        {
            /// <summary>
            /// Order matters only for naming; values are mapped to base editions in GetEdition, not
            /// by numeric value.
            /// </summary>
            SharePointFoundation2010,
            SearchServerExpress2010,
            SharePointServer2010StandardTrial,
            SharePointServer2010Standard,
            SharePointServer2010EnterpriseTrial,
            SharePointServer2010Enterprise,
            SearchServer2010Trial,
            SearchServer2010,
            ProjectServer2010Trial,
            ProjectServer2010,
            OfficeWebCompanions2010,
            SharePointFoundation2013,
            SharePointServer2013Standard,
            SharePointServer2013StandardTrial,
            SharePointServer2013Enterprise,
            SharePointServer2013EnterpriseTrial,
            ProjectServer2013,
            ProjectServer2013Trial,
            MicrosoftOfficeWebAppsServer2013,
            SharePointFoundation2016 ,
            SharePointServer2016Standard,
            SharePointServer2016StandardTrial ,
            SharePointServer2016Enterprise ,
            SharePointServer2016EnterpriseTrial ,
            ProjectServer2016,
            ProjectServer2016Trial,
            MicrosoftOfficeWebAppsServer2016
        }
        /// <summary>
        /// Les niveaux disponibles pour SharePoint (de l'edition la plus basique à la plus avancée)
        /// </summary>
        public enum BaseEdition
        {
            /// <summary>
            /// Version la plus basique : Windows SharePoint Services (WSS) ou encore nommé SharePoint Foundation
            /// </summary>
            Foundation = 0,
            /// <summary>
            /// Version standard : SharePoint Server 2007 ou 2010 ou 2013
            /// </summary>
            Standard = 1,
            /// <summary>
            /// Version avancée : SharePoint 2007 ou 2010 plus license Entreprise
            /// </summary>
            Enterprise = 2
        }

        #endregion

        #region | Variables privées |

        /// <summary>
        /// Built lazily on first access and shared by all callers; built under a lock, so a
        /// concurrent first use waits for the full table.
        /// </summary>
        private static Hashtable products;
        private static readonly object productsLock = new object();

        #endregion

        private static Hashtable SharePointProducts
        {
            get
            {
                // Keys are product GUID strings in upper case with no braces; the registry value
                // must match this exact form to be found.
                lock (productsLock)
                if (products is null)
                {
                    products = new Hashtable();
                    products.Add("BEED1F75-C398-4447-AEF1-E66E1F0DF91E", Editions.SharePointFoundation2010);
                    products.Add("1328E89E-7EC8-4F7E-809E-7E945796E511", Editions.SearchServerExpress2010);
                    products.Add("B2C0B444-3914-4ACB-A0B8-7CF50A8F7AA0", Editions.SharePointServer2010StandardTrial);
                    products.Add("3FDFBCC8-B3E4-4482-91FA-122C6432805C", Editions.SharePointServer2010Standard);
                    products.Add("88BED06D-8C6B-4E62-AB01-546D6005FE97", Editions.SharePointServer2010EnterpriseTrial);
                    products.Add("D5595F62-449B-4061-B0B2-0CBAD410BB51", Editions.SharePointServer2010Enterprise);
                    products.Add("BC4C1C97-9013-4033-A0DD-9DC9E6D6C887", Editions.SearchServer2010Trial);
                    products.Add("08460AA2-A176-442C-BDCA-26928704D80B", Editions.SearchServer2010);
                    products.Add("84902853-59F6-4B20-BC7C-DE4F419FEFAD", Editions.ProjectServer2010Trial);
                    products.Add("ED21638F-97FF-4A65-AD9B-6889B93065E2", Editions.ProjectServer2010);
                    products.Add("926E4E17-087B-47D1-8BD7-91A394BC6196", Editions.OfficeWebCompanions2010);
                    products.Add("9FF54EBC-8C12-47D7-854F-3865D4BE8118", Editions.SharePointFoundation2013);
                    products.Add("C5D855EE-F32B-4A1C-97A8-F0A28CE02F9C", Editions.SharePointServer2013Standard);
                    products.Add("CBF97833-C73A-4BAF-9ED3-D47B3CFF51BE", Editions.SharePointServer2013StandardTrial);
                    products.Add("B7D84C2B-0754-49E4-B7BE-7EE321DCE0A9", Editions.SharePointServer2013Enterprise);
                    products.Add("298A586A-E3C1-42F0-AFE0-4BCFDC2E7CD0", Editions.SharePointServer2013EnterpriseTrial);
                    products.Add("35466B1A-B17B-4DFB-A703-F74E2A1F5F5E", Editions.ProjectServer2013);
                    products.Add("BC7BAF08-4D97-462C-8411-341052402E71", Editions.ProjectServer2013Trial);
                    products.Add("D6B57A0D-AE69-4A3E-B031-1F993EE52EDC", Editions.MicrosoftOfficeWebAppsServer2013);
                    // These ids are the 2013 ones again: Hashtable.Add would throw on them, so the
                    // indexer sets them (same base editions).
                    products["9FF54EBC-8C12-47D7-854F-3865D4BE8118"] = Editions.SharePointFoundation2016;
                    products["C5D855EE-F32B-4A1C-97A8-F0A28CE02F9C"] = Editions.SharePointServer2016Standard;
                    products["CBF97833-C73A-4BAF-9ED3-D47B3CFF51BE"] = Editions.SharePointServer2016StandardTrial;
                    products["B7D84C2B-0754-49E4-B7BE-7EE321DCE0A9"] = Editions.SharePointServer2016Enterprise;
                    products["298A586A-E3C1-42F0-AFE0-4BCFDC2E7CD0"] = Editions.SharePointServer2016EnterpriseTrial;
                    products["35466B1A-B17B-4DFB-A703-F74E2A1F5F5E"] = Editions.ProjectServer2016;
                    products["BC7BAF08-4D97-462C-8411-341052402E71"] = Editions.ProjectServer2016Trial;
                    products["D6B57A0D-AE69-4A3E-B031-1F993EE52EDC"] = Editions.MicrosoftOfficeWebAppsServer2016;
                }
                return products;
            }
        }

        /// <summary>
        /// Méthode privé pour la recupération des informations sur la version de SharePoint
        /// </summary>
        /// <returns></returns>
        private static List<Editions> GetSharePointProduct()
        {
            List<Editions> editions = new List<Editions>();
            
            string registryKeyValue = string.Empty;

            // Each of 2010, 2013 and 2016 reads its own hive; any other build returns an empty
            // list, so the edition falls back to Foundation.
            switch (ProductVersionLong)
            {
                case 2010:
                    registryKeyValue = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\14.0\WSS\InstalledProducts\";
                    break;
                case 2013:
                    registryKeyValue = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\15.0\WSS\InstalledProducts\";
                    break;
                case 2016:
                    registryKeyValue = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\16.0\WSS\InstalledProducts\";
                    break;
                default:
                    Usl.WriteWarningDebug("No SharePoint Product is installed or found", ProductVersionLong.ToString());
                    return editions;
            }

            try
            {
                //We open the Registry key to read the Guid of all the installed product
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKeyValue, writable: false))
                {
                    foreach (string productKey in key.GetValueNames())
                    {
                        // Errors are caught per value so one bad entry does not stop reading the
                        // rest.
                        try
                        {
                            // Each value under InstalledProducts holds a product GUID; non-string
                            // values become null and are skipped via the inner catch.
                            string sharePointGuidKey = key.GetValue(productKey) as string;

                            //We check if the product GUID exist in the products hashtable
                            if (SharePointProducts[sharePointGuidKey] != null)
                            {
                                editions.Add((Editions)SharePointProducts[sharePointGuidKey]);
                                Usl.WriteInfoDebug("Installed SharePoint detected", SharePointProducts[sharePointGuidKey].ToString());
                            }
                            else
                            {
                                Usl.WriteWarningDebug("Unknown Installed SharePoint detected", sharePointGuidKey);
                            }
                        }
                        catch (Exception ex)
                        {
                            Usl.WriteExceptionDebug("GetSharePointProduct()", ex, typeof(SPVersion));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Usl.WriteExceptionDebug("GetSharePointProduct()", ex, typeof(SPVersion));
            }
            return editions;
        }

        /// <summary>
        /// Méthode publique de retour des informations sur la version installée
        /// (pour plus de détails : SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\14.0\WSS\InstalledProducts
        /// pour SharePoint 2010,
        /// SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\15.0\WSS\InstalledProducts
        /// pour SharePoint 2013 et
        /// SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\16.0\WSS\InstalledProducts
        /// pour SharePoint 2016)
        /// </summary>
        /// <returns>une valeur de : BaseEdition</returns>
        public static BaseEdition GetInstalledEdition()
        {
            // Several products can be installed together; the highest base edition found wins.
            List<Editions> installedProducts = GetSharePointProduct();
            List<BaseEdition> installedBaseEdition = new List<BaseEdition>();

            for (int i = 0; i < installedProducts.Count; i++)
            {
                installedBaseEdition.Add(GetEdition(installedProducts[i]));
            }

            if (installedBaseEdition.Contains(BaseEdition.Enterprise))
            {
                return BaseEdition.Enterprise;
            }
            else if (installedBaseEdition.Contains(BaseEdition.Standard))
            {
                return BaseEdition.Standard;
            }

            // Also returned when nothing was detected or the registry could not be read.
            return BaseEdition.Foundation;
        }

        /// <summary>
        /// Retourne la version du produit installé : SharePoint 2010 ou 2013
        /// </summary>
        /// <returns>2010 ou 2013</returns>
        public static int ProductVersionLong
        {
            get
            {
                SPFarm farm = SPFarm.Local;
                // BuildVersion as text starts with the major version, e.g. "15.0.4569.1000" gives
                // "15", then 2013.
                string buildVersion = Convert.ToString(farm.BuildVersion);
                // Assumes a two-digit major version; a shorter string throws in Substring.
                return ConvertSPVersionShortToLong(Int32.Parse(buildVersion.Substring(0, 2)));
            }
        }

        /// <summary>
        /// Retourne la version du produit installe
        /// </summary>
        /// <returns>16</returns>
        public static int ProductVersionShort
        {
            get
            {
                // Constant, not read from the farm, so any check against 16 always passes.
                return 16;
            }
        }

        /// <summary>
        /// Retourne la version du produit installe
        /// </summary>
        /// <returns>12/14/15</returns>
        public static string SPBuild
        {
            get
            {
                SPFarm farm = SPFarm.Local;
                return Convert.ToString(farm.BuildVersion);
            }
        }

        /// <summary>
        /// Méthode privé de convertion des informations de version de SharePoint
        /// selon les informations dans le registre windows
        /// </summary>
        /// <param name="sharePointProduct">Produit SharePoint installé</param>
        /// <returns>une valeur du type BaseEdition (Foundation, Standard ou Enterprise)</returns>
        private static BaseEdition GetEdition(Editions sharePointProduct)
        {
            switch (sharePointProduct)
            {
                case Editions.SharePointServer2010Enterprise:
                    return BaseEdition.Enterprise;
                case Editions.SharePointServer2010EnterpriseTrial:
                    return BaseEdition.Enterprise;
                case Editions.SharePointServer2010Standard:
                    return BaseEdition.Standard;
                case Editions.SharePointServer2010StandardTrial:
                    return BaseEdition.Standard;
                case Editions.SharePointServer2013Enterprise:
                    return BaseEdition.Enterprise;
                case Editions.SharePointServer2013EnterpriseTrial:
                    return BaseEdition.Enterprise;
                case Editions.SharePointServer2013Standard:
                    return BaseEdition.Standard;
                case Editions.SharePointServer2013StandardTrial:
                    return BaseEdition.Standard;
                case Editions.SharePointServer2016Enterprise:
                    return BaseEdition.Enterprise;
                case Editions.SharePointServer2016EnterpriseTrial:
                    return BaseEdition.Enterprise;
                case Editions.SharePointServer2016Standard:
                    return BaseEdition.Standard;
                case Editions.SharePointServer2016StandardTrial:
                    return BaseEdition.Standard;
                // Foundation, Search, Project and Office Web Apps products all count as Foundation
                // here.
                default:
                    return BaseEdition.Foundation;
            }
        }

        /// <summary>
        /// Converts short format product version to long format.
        /// </summary>
        /// <param name="shortVersion">2007=12, 2010=14, 2013=15</param>
        /// <returns>long product version</returns>
        public static int ConvertSPVersionShortToLong(int shortVersion)
        {
            switch (shortVersion)
            {
                case 11:
                    return 2003;
                case 12:
                    return 2007;
                case 14:
                    return 2010;
                case 15:
                    return 2013;
                case 16:
                    return 2016;
                default:
                    // Unknown major versions give 0, which GetSharePointProduct treats as no
                    // product installed.
                    return 0;
            }
        }
    }
}
