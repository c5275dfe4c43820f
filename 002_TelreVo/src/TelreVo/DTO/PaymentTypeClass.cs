/*
 * Wraps a list of PaymentTypeDTO as payment_types on an ApiResponse-derived type; the constructor
 * creates no list, so readers must handle null.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class PaymentTypeClass : ApiResponse
    {
        private IList<PaymentTypeDTO> paymentTypes;

        public IList<PaymentTypeDTO> payment_types
        {
            get 
            {
                return paymentTypes; 
            }

            set 
            {
                paymentTypes = value;
            }
        }

        public PaymentTypeClass()
        {

        }

    }
}
