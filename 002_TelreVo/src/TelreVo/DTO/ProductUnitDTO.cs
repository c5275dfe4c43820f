/*
 * Holds one product unit's id, unit name, deleted flag and two timestamps; there is no active
 * flag, only isDeleted.
 */
using System;

namespace TelreVo.DTO
{
    public class ProductUnitDTO
    {
        private int id;
        private string unitName;
        /// <summary>
        /// Defaults to false, so a new instance counts as not deleted.
        /// </summary>
        private bool deleted;
        /// <summary>
        /// Both timestamps are non-nullable DateTime, so an unset value reads as DateTime.MinValue
        /// instead of null, unlike PaymentTypeDTO where they are nullable.
        /// </summary>
        private DateTime created;
        private DateTime updated;

        public ProductUnitDTO()
        {

        }

        public int productUnitId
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

        public string unit 
        {
            get
            {
                return unitName; 
            }

            set
            {
                unitName = value;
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

        public DateTime updatedAt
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
