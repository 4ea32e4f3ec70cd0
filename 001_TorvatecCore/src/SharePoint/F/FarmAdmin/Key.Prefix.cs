namespace Torvatec.Core.SharePoint.F.FarmAdmin
{
    public partial class Key
    {
        /// <summary>
        /// First segment of every farm property key the library writes ("Torvatec.&lt;solution id&gt;.&lt;suffix&gt;")
        /// </summary>
        public const string FarmRegTorvatecKeyPrefix = "Torvatec";
    }
}
