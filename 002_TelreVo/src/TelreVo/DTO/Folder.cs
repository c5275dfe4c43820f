/*
 * Describes a tile folder record and wraps a list of them in an API response; each folder points
 * to a parent folder id and stores byte-sized X and Y values.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class FolderDTO
    {
        public short tileFolderId { get; set; }
        public string tileFolderName { get; set; }
        public int departmentId { get; set; }
        public Int16 parentTileFolderId { get; set; }
        /// <summary>
        /// Byte type limits the value to 0 through 255.
        /// </summary>
        public Byte tileFolderX { get; set; }
        public Byte tileFolderY { get; set; }
        public string folderImage { get; set; }
        public string folderImageUrl { get; set; }
        public string color { get; set; }
        public Nullable<System.DateTime> createdAt { get; set; }
        public Nullable<System.DateTime> updatedAt { get; set; }
        public Int16 tileGroupId { get; set; }
    }
    public class FolderClass:ApiResponse
    {
        public IList<FolderDTO> tile_folder { get; set; }
    }
}
