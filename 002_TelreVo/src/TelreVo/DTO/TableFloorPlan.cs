/*
 * Floor-plan data: rooms and the tables in them, linked by roomId. Each has active and deleted
 * flags and optional timestamps, and each has a response wrapper that returns a list of it.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class TableDTO
    {
        public int tableId { get; set; }
        public int roomId { get; set; }
        public int tableNumber { get; set; }
        public bool isActive { get; set; }
        public bool isDeleted { get; set; }
        /// <summary>
        /// Nullable&lt;DateTime&gt; is the same as DateTime?, so the value stays null when not
        /// supplied.
        /// </summary>
        public Nullable<System.DateTime> createdAt { get; set; }
        public Nullable<System.DateTime> updatedAt { get; set; }
    }

    public class TableClass : ApiResponse
    {
        public IList<TableDTO> table_list { get; set; }
    }

    public class RoomDTO
    {
        public int roomId { get; set; }
        public string roomName { get; set; }
        /// <summary>
        /// Held as given; nothing here orders rooms by it.
        /// </summary>
        public int sortOrder { get; set; }
        public bool isActive { get; set; }
        public bool isDeleted { get; set; }
        public Nullable<System.DateTime> createdAt { get; set; }
        public Nullable<System.DateTime> updatedAt { get; set; }
    }

    public class RoomClass : ApiResponse
    {
        public IList<RoomDTO> room_list { get; set; }
    }
}
