/*
 * Holds one supplier's master data: id, company number, name, address parts, contact channels,
 * customer number, note, flags and optional timestamps. Every property reads or writes its private
 * field directly; there is no validation, trimming or derived value, so whatever a caller sets is
 * returned unchanged. Reference-type members start null and flags start false.
 */
using System;

namespace TelreVo.DTO
{
    public class SupplierDTO
    {
        private int id;
        /// <summary>
        /// Company and customer numbers are strings, so leading zeros and letters are kept as given
        /// and no numeric range applies.
        /// </summary>
        private string companyNo;
        private string name;
        /// <summary>
        /// The address is split across address, zip and location; nothing here joins them or checks
        /// that they agree.
        /// </summary>
        private string supplierAddress;
        /// <summary>
        /// Zip is a string, so a code such as 01234 keeps its leading zero.
        /// </summary>
        private string zipCode;
        private string supplierLocation;
        private string phone;
        private string email;
        /// <summary>
        /// Stored as given; nothing checks that it is a valid web address.
        /// </summary>
        private string web;
        private string customerNo;
        private string supplierNote;
        /// <summary>
        /// active and deleted are independent flags, so an instance can read as both active and
        /// deleted at once; nothing here enforces a combination.
        /// </summary>
        private bool active;
        private bool deleted;
        /// <summary>
        /// Nullable, so an unset createdAt reads as null, unlike SupplierContactPersonDTO where it
        /// reads DateTime.MinValue.
        /// </summary>
        private DateTime? created;
        private DateTime? updated;

        public SupplierDTO()
        {

        }

        /// <summary>
        /// A zero supplierId is what an unset instance reports, since int defaults to 0.
        /// </summary>
        public int supplierId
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

        public string companyNumber
        {
            get
            {
                return companyNo; 
            }

            set
            {
                companyNo = value;
            }
        }

        public string supplierName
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

        public string address
        {
            get
            {
                return supplierAddress; 
            }

            set
            {
                supplierAddress = value;
            }
        }

        public string zip
        {
            get
            {
                return zipCode; 
            }

            set
            {
                zipCode = value;
            }
        }

        public string location
        {
            get
            {
                return supplierLocation; 
            }

            set
            {
                supplierLocation = value;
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

        public string webAddress
        {
            get
            {
                return web; 
            }

            set
            {
                web = value;
            }
        }

        public string customerNumber
        {
            get
            {
                return customerNo; 
            }

            set
            {
                customerNo = value;
            }
        }

        public string note
        {
            get
            {
                return supplierNote; 
            }

            set
            {
                supplierNote = value;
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
