/*
 * Holds one supplier contact: its own id, the supplier id it points to, name, phone, email, flags
 * and timestamps. Each accessor maps straight to a differently named private field with no checks.
 */
using System;

namespace TelreVo.DTO
{
    public class SupplierContactPersonDTO
    {
        private int contactId;
        /// <summary>
        /// Holds the supplier's numeric id, matching the int supplierId on SupplierDTO; nothing
        /// here checks that such a supplier exists.
        /// </summary>
        private int supplier;
        private string contactName;
        /// <summary>
        /// Phone and email are free-form strings; no format is enforced, and unset they read as
        /// null.
        /// </summary>
        private string phone;
        private string email;
        private bool active;
        private bool deleted;
        /// <summary>
        /// createdAt is non-nullable and reads DateTime.MinValue when unset, whereas SupplierDTO's
        /// createdAt is nullable, so assigning that value here needs .Value, which throws when it
        /// is null.
        /// </summary>
        private DateTime created;
        private DateTime? updated;

        public SupplierContactPersonDTO()
        {

        }

        /// <summary>
        /// The public property is id while the field is contactId; binding by name sees id.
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

        public int supplierId
        {
            get
            {
                return supplier; 
            }

            set
            {
                supplier = value;
            }
        }

        public string supplierContactName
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

        public string emailAddress
        {
            get
            {
                return email; 
            }

            set
            {
                email = value;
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
