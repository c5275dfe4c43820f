/*
 * Holds data for POS users: UserDTO carries one user's identity, contact, login and status fields,
 * UserClass carries a list of them in pos_users, and UserInfoClass carries a single user in
 * pos_user_info, both extending ApiResponse.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class UserDTO
    {
        public int userId { get; set; }
        public int departmentId { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string nameOnReceipt { get; set; }
        /// <summary>
        /// This is a byte here, while UserGroupDTO.posUgId is an int, so this field can hold only
        /// values from 0 to 255.
        /// </summary>
        public byte posUgId { get; set; }
        public string sSN { get; set; }
        public string pinCode { get; set; }
        public string cardNumber { get; set; }
        public string position { get; set; }
        public string address { get; set; }
        public string zip { get; set; }
        public string location { get; set; }
        public string phoneNumber { get; set; }
        public string email { get; set; }
        public string url { get; set; }
        public string userImage { get; set; }
        public string userImageUrl { get; set; }
        public string comments { get; set; }
        public byte statusId { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
        public bool isActive { get; set; }
        public bool isDeleted { get; set; }
        /// <summary>
        /// Both timestamps are nullable, so a missing value stays null rather than becoming
        /// DateTime.MinValue.
        /// </summary>
        public Nullable<DateTime> createdAt { get; set; }
        public Nullable<DateTime> updatedAt { get; set; }
    }

    public class UserClass: ApiResponse
   {
        public IList<UserDTO> pos_users { get; set; }
    }

    public class UserInfoClass : ApiResponse
    {
        public UserDTO pos_user_info { get; set; }
    }
}
