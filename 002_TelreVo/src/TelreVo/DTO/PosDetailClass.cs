/*
 * Wraps a list of PosDetailDTO as pos_details on an ApiResponse-derived type; no list is created,
 * so it starts null.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class PosDetailClass : ApiResponse
    {
        private IList<PosDetailDTO> posDetails;

        public IList<PosDetailDTO> pos_details
        {
            get
            {
                return posDetails; 
            }

            set
            {
                posDetails = value;
            }
        }

        public PosDetailClass()
        {

        }
    }
}
