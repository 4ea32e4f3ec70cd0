/*
 * Builds a list of TileData entries. Callers set the current tile's properties, then AddTile
 * copies them into a new entry, so the same properties can be reset and reused for the next tile.
 * GetTiles returns the live list, not a copy.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.ComponentModel;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.Web.Caching;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;

namespace Torvatec.WebPart.Aeme.F.WebPartMain.Class
{
    class Tile
    {
        #region Properties

        protected TileData tile;

        internal List<TileData> MyTiles
        {
            get { return myTiles; }
            set { myTiles = value; }
        }

        internal string Title
        { get; set; }

        internal string Description
        { get; set; }

        internal TileLaunchBehavior LaunchBehaviour
        { get; set; }

        internal string DestinationUrl
        { get; set; }

        internal string ImageUrl
        { get; set; }

        internal int OrderId
        { get; set; }

        protected List<TileData> myTiles = new List<TileData>();


        #endregion

        #region Constructor

        internal Tile()
        {
            tile = new TileData();
        }


        #endregion

        #region Method

        internal List<TileData> GetTiles()
        {
            return MyTiles;
        }

        internal void AddTile()
        {
            TileData tile = new TileData();

            // IDs follow the list length, e.g. the third tile added gets 3. They stay unique only
            // while entries are only ever appended.
            tile.ID = MyTiles.Count + 1; // without this ID, this will not be saved
            tile.Title = Title;
            tile.Description = Description;
            tile.BackgroundImageLocation = ImageUrl;
            tile.LaunchBehavior = LaunchBehaviour;
            tile.LinkLocation = DestinationUrl;

            tile.TileOrder = OrderId;
            // Every tile gets the same custom field, "Extra", with the value "ExtraValue".
            tile.AddCustomField("Extra", "ExtraValue");
            MyTiles.Add(tile);
        }

        #endregion
    }
}
