/*
 * Holds constants for the partial SPVersion class: the two registry paths that hold the
 * InstalledProducts lists of SharePoint 14.0 and 15.0, and one product GUID string per edition,
 * written in uppercase without braces. Both paths end in a backslash, and the GUIDs are grouped
 * with the 2010 editions first, then the 2013 ones.
 */
namespace Torvatec.Core.SharePoint.F.FarmAdmin
{
    public partial class SPVersion
    {
        /// <summary>
        /// Registry keys listing the installed products of SharePoint 2010 (14.0) and 2013 (15.0)
        /// </summary>
        private const string Microsoft14Key = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\14.0\WSS\InstalledProducts\";
        /// <summary>
        /// Differs from the 14.0 path only in its version segment, so each version keeps its own
        /// list of installed products.
        /// </summary>
        private const string Microsoft150Key = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\15.0\WSS\InstalledProducts\";

        /// <summary>
        /// Product GUIDs found as values under InstalledProducts, one per edition
        /// </summary>
        private const string SharePointFoundation2010Key = "BEED1F75-C398-4447-AEF1-E66E1F0DF91E";
        /// <summary>
        /// Trial and full editions of the same product carry separate GUIDs, so a test for an
        /// edition has to accept both.
        /// </summary>
        private const string SearchServerExpress2010Key = "1328E89E-7EC8-4F7E-809E-7E945796E511";
        private const string SharePointServer2010StandardTrialKey = "B2C0B444-3914-4ACB-A0B8-7CF50A8F7AA0";
        private const string SharePointServer2010StandardKey = "3FDFBCC8-B3E4-4482-91FA-122C6432805C";
        private const string SharePointServer2010EnterpriseTrialKey = "88BED06D-8C6B-4E62-AB01-546D6005FE97";
        private const string SharePointServer2010EnterpriseKey = "D5595F62-449B-4061-B0B2-0CBAD410BB51";
        private const string SearchServer2010TrialKey = "BC4C1C97-9013-4033-A0DD-9DC9E6D6C887";
        private const string SearchServer2010Key = "08460AA2-A176-442C-BDCA-26928704D80B";
        private const string ProjectServer2010TrialKey = "84902853-59F6-4B20-BC7C-DE4F419FEFAD";
        private const string ProjectServer2010Key = "ED21638F-97FF-4A65-AD9B-6889B93065E2";
        private const string OfficeWebCompanions2010Key = "926E4E17-087B-47D1-8BD7-91A394BC6196";
        /// <summary>
        /// From here on, the GUIDs belong to the 15.0 products.
        /// </summary>
        private const string SharePointFoundation2013Key = "9FF54EBC-8C12-47D7-854F-3865D4BE8118";
        private const string SharePointServer2013StandardKey = "C5D855EE-F32B-4A1C-97A8-F0A28CE02F9C";
        private const string SharePointServer2013StandardTrialKey = "CBF97833-C73A-4BAF-9ED3-D47B3CFF51BE";
        private const string SharePointServer2013EnterpriseKey = "B7D84C2B-0754-49E4-B7BE-7EE321DCE0A9";
        private const string SharePointServer2013EnterpriseTrialKey = "298A586A-E3C1-42F0-AFE0-4BCFDC2E7CD0";
        private const string ProjectServer2013Key = "35466B1A-B17B-4DFB-A703-F74E2A1F5F5E";
        private const string ProjectServer2013TrialKey = "BC7BAF08-4D97-462C-8411-341052402E71";
        /// <summary>
        /// Office Web Apps Server 2013 has its GUID here, alongside the SharePoint editions.
        /// </summary>
        private const string MicrosoftOfficeWebAppsServer2013Key = "D6B57A0D-AE69-4A3E-B031-1F993EE52EDC";
    }
}
