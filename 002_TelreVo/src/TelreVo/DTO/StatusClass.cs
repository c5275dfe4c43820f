/*
 * Pairs a status list with a separate total_count and does not derive from ApiResponse, matching
 * PrinterClass in shape.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class StatusClass
    {
        /// <summary>
        /// Set independently of status; nothing keeps it equal to status.Count, and it reads 0
        /// until assigned.
        /// </summary>
        private int totalCount;
        private IList<StatusDTO> statusList;

        public int total_count
        {
            get
            {
                return totalCount; 
            }

            set
            {
                totalCount = value;
            }
        }

        public IList<StatusDTO> status
        {
            get
            {
                return statusList; 
            }

            set
            {
                statusList = value;
            }
        }

        public StatusClass()
        {

        }
    }
}
