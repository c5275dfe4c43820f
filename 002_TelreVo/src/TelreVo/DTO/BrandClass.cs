/*
 * Defines response shapes: ApiResponse carries a total count, a code, an unauthorized flag and a
 * DateTime, BrandClass adds a brand list to it, and MethodResponse reports a method's status,
 * message and code.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public partial class ApiResponse
    {
        public int total_count { get; set; }
        public int code { get; set; }
        public bool isUnauthorized { get; set; }
        public DateTime dateTimeBeforeQryExec { get; set; }
    }
    public class BrandClass : ApiResponse
    {
        public IList<BrandDTO> brands { get; set; }
    }
    public class MethodResponse
    {
        public bool Status { get; set; }
        public bool IsEmptyDataFound { get; set; }
        public string Message { get; set; }
        public int Code { get; set; }
        public bool IsUnauthorized { get; set; }
        public bool updatedStatus { get; set; }
    }
}
