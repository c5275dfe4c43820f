/*
 * Wraps a list of SupportContactDetailDTO as support_contact_details on an ApiResponse-derived
 * type; the list stays null until a caller assigns one.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class SupportContactDetailClass : ApiResponse
    {
        private IList<SupportContactDetailDTO> supportContactDetails;

        public IList<SupportContactDetailDTO> support_contact_details
        {
            get
            {
                return supportContactDetails; 
            }

            set
            {
                supportContactDetails = value;
            }
        }

        public SupportContactDetailClass()
        {

        }
    }
}
