/*
 * Entity classes for a grid layout and a floor plan. Groups, folders and tiles sit at byte X and Y
 * positions. Tile products attach a product and a quantity to a tile, and rooms hold numbered
 * tables with a sort order. Links between them are plain id columns with no navigation properties.
 */
using System.ComponentModel.DataAnnotations;

namespace PTEntityModel
{
    public class TempGroups
    {
        [Key] public virtual int GroupId { get; set; }
        public virtual string GroupName { get; set; }
        public virtual string GroupColor { get; set; }
        /// <summary>
        /// Positions are bytes, so each coordinate runs from 0 to 255.
        /// </summary>
        public virtual byte GroupX { get; set; }
        public virtual byte GroupY { get; set; }
        public virtual bool IsDefaultSelected { get; set; }
    }

    public class TempFolders
    {
        [Key] public virtual int FolderId { get; set; }
        public virtual string FolderName { get; set; }
        public virtual string FolderColor { get; set; }
        public virtual string FolderImage { get; set; }
        public virtual byte FolderX { get; set; }
        public virtual byte FolderY { get; set; }
        /// <summary>
        /// A folder may sit in a group, under a parent folder, or in neither, since both ids are
        /// nullable; ParentFolderId is a short, so it holds ids up to 32767 while FolderId is an
        /// int.
        /// </summary>
        public virtual int? GroupId { get; set; }
        public virtual short? ParentFolderId { get; set; }
    }

    public class TempTiles
    {
        [Key] public virtual int TileId { get; set; }
        public virtual int GroupId { get; set; }
        public virtual int? FolderId { get; set; }
        public virtual string TileName { get; set; }
        public virtual string TileColor { get; set; }
        public virtual string TileImage { get; set; }
        public virtual byte TileX { get; set; }
        public virtual byte TileY { get; set; }
    }

    public class TempTileProducts
    {
        [Key] public virtual int TileProductsId { get; set; }
        /// <summary>
        /// TileId here is a short (up to 32767), while TempTiles.TileId is an int.
        /// </summary>
        public virtual short TileId { get; set; }
        public virtual int ProductId { get; set; }
        public virtual decimal Quantity { get; set; }
    }

    public class TempRooms
    {
        [Key] public virtual int RoomId { get; set; }
        public virtual string RoomName { get; set; }
        public virtual int SortOrder { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool IsDeleted { get; set; }
    }

    public class TempTables
    {
        [Key] public virtual int TableId { get; set; }
        public virtual int RoomId { get; set; }
        public virtual int TableNumber { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool IsDeleted { get; set; }
    }
}
