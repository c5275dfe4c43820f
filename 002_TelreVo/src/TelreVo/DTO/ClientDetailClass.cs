/*
 * Client record carried by ClientDetailClass, which extends ApiResponse and adds one
 * ClientDetailDTO under client_info. The DTO holds contact and address strings, two image fields,
 * three bool status flags and optional creation and update timestamps.
 */
using System;

namespace TelreVo.DTO
{
    public class ClientDetailDTO
    {
        /// <summary>
        /// A byte, so client ids are limited to the range 0 through 255.
        /// </summary>
        public byte clientId { get; set; }

        public string clientName { get; set; }

        public string clientNumber { get; set; }

        public string address { get; set; }

        public string zip { get; set; }

        public string phoneNumber { get; set; }

        public string location { get; set; }

        public string email { get; set; }

        public string url { get; set; }

        public string clientImage { get; set; }

        public string clientImageUrl { get; set; }

        public string comment { get; set; }

        public bool isActive { get; set; }

        public bool isDeleted { get; set; }

        public bool updatedStatus { get; set; }

        public DateTime? createdAt { get; set; }

        public DateTime? updatedAt { get; set; }
    }

    public class ClientDetailClass : ApiResponse
    {
        public ClientDetailDTO client_info { get; set; }
    }

}
