/*
 * Describes one point-of-sale entry: id, name, number, department, key, comment, design text,
 * active and deleted flags, and timestamps. Each property is a direct pass-through to its private
 * field, with no validation or derived values.
 */
using System;

namespace TelreVo.DTO
{
    public class PosDetailDTO
    {
        private int id;
        private string posName;
        /// <summary>
        /// The number is kept as a string, so leading zeros survive and no numeric range applies.
        /// </summary>
        private string number;
        /// <summary>
        /// A short, so department ids above 32767 cannot be held; TileDTO and
        /// SupportContactDetailDTO use int for their departmentId, and narrowing 40000 with an
        /// unchecked cast gives -25536.
        /// </summary>
        private short deptId;
        private string key;
        private string posComment;
        private string design;
        private bool active;
        private bool deleted;
        /// <summary>
        /// Non-nullable: an unset createdAt reads as DateTime.MinValue, while updatedAt below is
        /// nullable and reads as null.
        /// </summary>
        private DateTime created;
        private DateTime? updated;

        public PosDetailDTO()
        {

        }

        public int posId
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

        /// <summary>
        /// The public name is name while the field is posName; code binding by property name must
        /// use the public names.
        /// </summary>
        public string name 
        {
            get
            {
                return posName; 
            }

            set
            {
                posName = value;
            }
        }

        public string posNumber
        {
            get
            {
                return number; 
            }

            set
            {
                number = value;
            }
        }

        public short departmentId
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

        public string posKey
        {
            get
            {
                return key; 
            }

            set
            {
                key = value;
            }
        }

        public string comment
        {
            get
            {
                return posComment; 
            }

            set
            {
                posComment = value;
            }
        }

        public string posDesign
        {
            get
            {
                return design; 
            }

            set
            {
                design = value;
            }
        }

        public bool isActive
        {
            get
            {
                return active; 
            }

            set
            {
                active = value;
            }
        }

        public bool isDeleted
        {
            get
            {
                return deleted; 
            }

            set
            {
                deleted = value;
            }
        }

        public DateTime createdAt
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
