/*
 * Plain holder for one payment method's id, code, comment, active and deleted flags and optional
 * timestamps; the setters store values unchecked.
 */
using System;

namespace TelreVo.DTO
{
    public class PaymentTypeDTO
    {
        /// <summary>
        /// A byte id, so only 0 through 255 can be held; a larger int needs an explicit cast, which
        /// wraps in unchecked code (256 becomes 0).
        /// </summary>
        private byte methodId;
        private string methodCode;
        private string methodComments;
        private bool active;
        private bool deleted;
        /// <summary>
        /// Both timestamps are nullable here, so an unset createdAt reads as null rather than
        /// DateTime.MinValue.
        /// </summary>
        private DateTime? created;
        private DateTime? updated;

        public PaymentTypeDTO()
        {

        }

        public byte paymentMethodId
        {
            get { return methodId; }
            set { methodId = value; }
        }

        public string paymentMethodCode
        {
            get { return methodCode; }
            set { methodCode = value; }
        }

        public string comments
        {
            get { return methodComments; }
            set { methodComments = value; }
        }

        public bool isActive
        {
            get { return active; }
            set { active = value; }
        }

        public bool isDeleted
        {
            get { return deleted; }
            set { deleted = value; }
        }

        public DateTime? createdAt
        {
            get { return created; }
            set { created = value; }
        }

        public DateTime? updatedAt
        {
            get { return updated; }
            set { updated = value; }
        }
    }
}
