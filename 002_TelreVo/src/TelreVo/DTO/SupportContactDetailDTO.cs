/*
 * Holds one support contact: id, department id, name, email, phone, active and deleted flags, and
 * timestamps, each passed straight through to its field.
 */
using System;

namespace TelreVo.DTO
{
    public class SupportContactDetailDTO
    {
        private int contactId;
        /// <summary>
        /// An int, wider than the short departmentId on PosDetailDTO; a value such as 40000 fits
        /// here but wraps to -25536 if narrowed to short without checks.
        /// </summary>
        private int deptId;
        private string contactName;
        /// <summary>
        /// The field is emailAddress while the public property is email, the reverse of
        /// SupplierDTO, where emailAddress is the public name.
        /// </summary>
        private string emailAddress;
        private string phone;
        private bool active;
        private bool deleted;
        /// <summary>
        /// createdAt is non-nullable and reads DateTime.MinValue if never set; updatedAt is
        /// nullable and reads null.
        /// </summary>
        private DateTime created;
        private DateTime? updated;

        public SupportContactDetailDTO()
        {

        }

        /// <summary>
        /// An unset instance reports id 0, the int default, which cannot be told apart from a real
        /// id of 0.
        /// </summary>
        public int id
        {
            get
            {
                return contactId; 
            }

            set
            {
                contactId = value;
            }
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

        public string name
        {
            get
            {
                return contactName; 
            }

            set
            {
                contactName = value;
            }
        }

        public string email
        {
            get
            {
                return emailAddress; 
            }

            set
            {
                emailAddress = value;
            }
        }

        public string phoneNumber
        {
            get
            {
                return phone; 
            }

            set
            {
                phone = value;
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
