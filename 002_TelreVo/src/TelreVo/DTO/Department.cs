/*
 * Adds a department list to the inherited API response type.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class DepartmentListClass : ApiResponse
    {
        public IList<DepartmentDTO> department_list { get; set; }
    }
}
