/*
 * Holds application log entries, each with a date, text and error flag, grouped under posId in
 * AppLogDTOClass.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class AppLogDTO
    {
        public DateTime logDate { get; set; }
        public string logDetails { get; set; }
        public bool hasAnyError { get; set; }
    }
    public class AppLogDTOClass
    {
        public int posId { get; set; }
        public IList<AppLogDTO> pos_app_log { get; set; }
    }
}
