/*
 * Superadmin setting records, each a code with an active flag, plus a response carrying the list,
 * a count and an update status.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class SASettingDTO
    {
        public int Id { get; set; }
        public string code { get; set; }
        public bool isActive { get; set; }
    }

    public class SASettingDTOClass : ApiResponse
    {
        public IList<SASettingDTO> superadmin_settings { get; set; }
        public int total_count { get; set; }
        public bool updatedStatus { get; set; }
    }
}
