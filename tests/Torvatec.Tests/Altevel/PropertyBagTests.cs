/*
 * Checks the property bags that keep solution settings in SPWeb.AllProperties. It covers a
 * caller-derived AEPropertyBag scoped to a web or a site, and the web part's own bag and
 * AEProperties types, which are reached by reflection through their full type names. It also
 * covers the XML validator behind the config streams. The direct AllProperties reads show how
 * stored keys are built: Asm, then the web ID for web-scoped values, an optional web part ID, and
 * the enum member name, all joined by underscores.
 */
using System;
using System.IO;
using System.Reflection;
using ALTEVEL.SharePoint.Core.AELog;
using ALTEVEL.SharePoint.Core.AESolution;
using Microsoft.SharePoint;
using Xunit;

namespace Torvatec.Tests.Altevel
{
    public class PropertyBagTests : AltevelTest
    {
        /// <summary>A calling solution's bag.</summary>
        class SettingsBag : AEPropertyBag
        {
            public enum Keys { Theme, Size }
            public SettingsBag(SPWeb web) : base(web, new AEUslLog(Asm)) { }
            public SettingsBag(SPSite site) : base(site, new AEUslLog(Asm)) { }
        }

        /// <summary>
        /// Full type names in the web part assembly. The "+PropertyKey" suffix names the nested
        /// enum in reflection's nested-type syntax.
        /// </summary>
        const string WebPartBag = "Torvatec.WebPart.Aeme.F.Class.AEPropertyBag", Properties = "Torvatec.WebPart.Aeme.F.WebPartMain.Class.AEProperties";
        static object BagKey(string member) => Enum(WebPartBag + "+PropertyKey", member);
        static object PropertyKey(string member) => Enum(Properties + "+PropertyKey", member);
        /// <summary>
        /// A null stream passes through as null, so a case with no stream is not mistaken for an
        /// empty one.
        /// </summary>
        static string Read(MemoryStream stream) => stream == null ? null : new StreamReader(stream).ReadToEnd();

        [Fact]
        public void ACallersBag_KeepsWebAndSiteValuesApart()
        {
            SPWeb sub = SPStandIn.AddWeb(Site, "sub");
            var web = new SettingsBag(sub);
            var site = new SettingsBag(sub.Site);

            // Saving twice under one key overwrites the value, so Theme reads "light".
            web.Save(SettingsBag.Keys.Theme, "dark");
            web.Save(SettingsBag.Keys.Theme, "light");
            web.Save(SettingsBag.Keys.Size, "2");
            site.Save(SettingsBag.Keys.Theme, "blue");

            Assert.Equal("light", web.Get(SettingsBag.Keys.Theme));
            Assert.Equal("blue", site.Get(SettingsBag.Keys.Theme));
            // Web-scoped keys put the web ID between Asm and the key name, and site-scoped keys do
            // not, so the two Theme values never collide.
            Assert.Equal("light", sub.AllProperties[Asm + "_" + sub.ID + "_Theme"]);
            Assert.Equal("blue", Web.AllProperties[Asm + "_Theme"]);
            // The saves leave AllowUnsafeUpdates set to false on the web.
            Assert.False(sub.AllowUnsafeUpdates);

            web.Remove(sub, SettingsBag.Keys.Size);
            Assert.False(web.KeyExists(SettingsBag.Keys.Size));
            Assert.True(web.KeyExists(SettingsBag.Keys.Theme));
            // RemoveAll clears only this bag's web-scoped keys. Get then returns an empty string
            // for the missing key, and the site-scoped Theme survives.
            web.RemoveAll();
            Assert.Equal("", web.Get(SettingsBag.Keys.Theme));
            Assert.True(site.KeyExists(SettingsBag.Keys.Theme));
            // The removal is logged with the full stored key name.
            Assert.Equal("Property Bag removed : " + Asm + "_" + sub.ID + "_Theme", Messages()[0]);
        }

        [Fact]
        public void WebPartBag_SavesPerWeb_AndRemovesOnlyItsWebsKeys()
        {
            SPWeb sub = SPStandIn.AddWeb(Site, "sub");
            Invoke(WebPartBag, "Save", Web, BagKey("KeySample1"), "root");
            Invoke(WebPartBag, "Save", sub, BagKey("KeySample1"), "one");
            Invoke(WebPartBag, "Save", sub, BagKey("KeySample2"), "two");
            // A key written without the bag's prefix, used to show that RemoveAll leaves keys it
            // does not own.
            sub.AllProperties["other"] = "other";

            Assert.Equal("one", Invoke(WebPartBag, "Get", sub, BagKey("KeySample1")));
            Invoke(WebPartBag, "Remove", sub, BagKey("KeySample1"));
            Assert.Equal("", Invoke(WebPartBag, "Get", sub, BagKey("KeySample1")));
            Invoke(WebPartBag, "RemoveAll", sub);

            Assert.Equal("", Invoke(WebPartBag, "Get", sub, BagKey("KeySample2")));
            Assert.Equal("other", sub.AllProperties["other"]);
            // The root web's value under the same key is untouched, because each web keeps its own
            // entries.
            Assert.Equal("root", Invoke(WebPartBag, "Get", Web, BagKey("KeySample1")));
        }

        /// <summary>
        /// Well-formed XML comes back as a stream with no message. Malformed XML gives no stream
        /// and puts the validator's error text in UserDialogErrorOutput. An empty value gives
        /// neither a stream nor a message.
        /// </summary>
        [Theory]
        [InlineData("<Nav><Tile Title=\"A\" /></Nav>", true, "")]
        [InlineData("<Nav><Tile></Nav>", false, "Error in stored XML: The source is corrupt and needs validation")]
        [InlineData("", false, "")]
        public void WebPartBag_GetConfigXmlStream_GivesValidXmlOnly(string xml, bool stream, string message)
        {
            Invoke(WebPartBag, "Save", Web, BagKey("KeySample1"), xml);
            // Created through its non-public constructor, which takes the web, because
            // GetConfigXmlStream and UserDialogErrorOutput are instance members.
            object bag = Activator.CreateInstance(WebPartAssembly.GetType(WebPartBag), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { Web }, null);

            string read = Read((MemoryStream)Invoke(bag, "GetConfigXmlStream", BagKey("KeySample1")));

            Assert.Equal(stream ? xml : null, read);
            // Trim drops any whitespace around the collected error text before it is compared.
            Assert.Equal(message, bag.GetType().GetProperty("UserDialogErrorOutput", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bag).ToString().Trim());
        }

        [Fact]
        public void XmlValidators_KeepTheirOwnResults()
        {
            Type validator = WebPartAssembly.GetType("Torvatec.WebPart.Aeme.F.Class.AEXmlValidator", true);
            object Create(string xml) => Activator.CreateInstance(validator, BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { xml, Enum("Torvatec.WebPart.Aeme.F.Class.AEXmlValidator+InputType", "String") }, null);
            // Two validators are built one after the other, so the test can show that the corrupt
            // input's errors do not carry over to the valid one.
            object corrupt = Create("<Nav><Tile></Nav>"), valid = Create("<Nav />");

            Assert.False((bool)Invoke(corrupt, "Validate"));
            Assert.True((bool)Invoke(valid, "Validate"));
            Assert.NotEmpty((System.Collections.ArrayList)Invoke(corrupt, "GetErrors"));
        }

        [Fact]
        public void AEProperties_KeepAValuePerWebPart_AndGiveNoStreamWhenEmpty()
        {
            // The same key on the same web with different web part IDs, P1 and P2, keeps two
            // separate values.
            Invoke(Properties, "Save", Web, PropertyKey("NavPosition"), "P1", "top");
            Invoke(Properties, "Save", Web, PropertyKey("NavPosition"), "P2", "tile");

            // The stored key for P1 is Asm, the web ID, P1 and NavPosition, joined by underscores.
            Assert.Equal("top", Web.AllProperties[Asm + "_" + Web.ID + "_P1_NavPosition"]);
            Assert.Equal("tile", Invoke(Properties, "Get", Web, PropertyKey("NavPosition"), "P2"));
            // GetAsXmlStream returns null while nothing is stored for that key.
            Assert.Null(Invoke(Properties, "GetAsXmlStream", Web, PropertyKey("DataSourceConfig"), "P1"));
            Invoke(Properties, "Save", Web, PropertyKey("DataSourceConfig"), "P1", "<Nav />");
            Assert.Equal("<Nav />", Read((MemoryStream)Invoke(Properties, "GetAsXmlStream", Web, PropertyKey("DataSourceConfig"), "P1")));

            // Removing P1's value leaves P2's value under the same key in place.
            Invoke(Properties, "Remove", Web, PropertyKey("NavPosition"), "P1");

            Assert.Equal("", Invoke(Properties, "Get", Web, PropertyKey("NavPosition"), "P1"));
            Assert.Equal("tile", Invoke(Properties, "Get", Web, PropertyKey("NavPosition"), "P2"));
        }
    }
}
