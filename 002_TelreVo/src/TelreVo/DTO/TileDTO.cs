/*
 * Describes one tile: department, tile, folder and group ids, name, grid position, an image string
 * and an image URL, colour text, and optional timestamps. Every property is a direct pass-through
 * to its field with no checks or derived values.
 */
using System;

namespace TelreVo.DTO
{
    public class TileDTO
    {
        /// <summary>
        /// An int, while the three ids below are short; a tile id above 32767 cannot be held, and
        /// an unchecked cast of 33000 to short yields -32536.
        /// </summary>
        private int deptId;
        private short id;
        private short folderId;
        private string name;
        /// <summary>
        /// Position is two bytes, so each coordinate runs 0 to 255; casting 256 from int in
        /// unchecked code stores 0, and negatives cannot be held.
        /// </summary>
        private byte x;
        private byte y;
        /// <summary>
        /// image and imageUrl are separate strings; nothing here keeps them consistent or prefers
        /// one over the other.
        /// </summary>
        private string image;
        private string imageUrl;
        /// <summary>
        /// Colour is free text; no format is parsed or checked.
        /// </summary>
        private string tileColor;
        private short groupId;
        /// <summary>
        /// Both timestamps are nullable, so unset values read as null.
        /// </summary>
        private DateTime? created;
        private DateTime? updated;

        public TileDTO()
        {

        }

        public int departmentId
        {
            get
            {
                return deptId; 
            }

            set
            {
                deptId = value;
            }
        }

        public short tileId
        {
            get
            {
                return id; 
            }

            set
            {
                id = value;
            }
        }

        public short tileFolderId
        {
            get
            {
                return folderId; 
            }

            set
            {
                folderId = value;
            }
        }

        public string tileName
        {
            get
            {
                return name; 
            }

            set
            {
                name = value;
            }
        }

        public byte tileX
        {
            get
            {
                return x; 
            }

            set
            {
                x = value;
            }
        }

        public byte tileY
        {
            get
            {
                return y; 
            }

            set
            {
                y = value;
            }
        }

        public string tileImage
        {
            get
            {
                return image; 
            }

            set
            {
                image = value;
            }
        }

        public string tileImageUrl
        {
            get
            {
                return imageUrl; 
            }

            set
            {
                imageUrl = value;
            }
        }

        public string color
        {
            get
            {
                return tileColor; 
            }

            set
            {
                tileColor = value;
            }
        }

        public short tileGroupId
        {
            get
            {
                return groupId; 
            }

            set
            {
                groupId = value;
            }
        }

        public DateTime? createdAt
        {
            get
            {
                return created; 
            }

            set
            {
                created = value;
            }
        }

        public DateTime? updatedAt
        {
            get
            {
                return updated; 
            }

            set
            {
                updated = value;
            }
        }
    }
}
