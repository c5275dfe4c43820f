/*
 * Data shapes for check-in and check-out: CheckInOutClass extends ApiResponse with optional
 * check-in and check-out times, a list of CheckInOutDTO rows giving a user's names, check-in time
 * and isCheckIn flag, and a list of CheckInOutSendDTO pairs of posUserId and employeeId.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class CheckInOutDTO
    {
        public int userId { get; set; }

        public string firstname { get; set; }

        public string lastname { get; set; }

        public string username { get; set; }

        public DateTime checkInAt { get; set; }

        public Boolean isCheckIn { get; set; }
    }

    public class CheckInOutSendDTO
    {
        public int posUserId { get; set; }

        public int employeeId { get; set; }
    }

    public class CheckInOutClass : ApiResponse
    {
        public Nullable<System.DateTime> checkInAt { get; set; }
        public Nullable<System.DateTime> checkOutAt { get; set; }
        public IList<CheckInOutDTO> check_in_out_info { get; set; }
        public IList<CheckInOutSendDTO> checkInOutData { get; set; }
    }

}
