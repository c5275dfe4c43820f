/*
 * Describes a module record with active and deleted flags, and wraps a list of them in an API
 * response.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class PosModuleDTO
    {
        public int moduleId { get; set; }
        public string moduleName { get; set; }
        public string moduleKey { get; set; }
        public bool isActive { get; set; }
        public bool isDeleted { get; set; }
        /// <summary>
        /// Nullable, so an absent timestamp is null, not DateTime.MinValue.
        /// </summary>
        public Nullable<System.DateTime> createdAt { get; set; }
        public Nullable<System.DateTime> updatedAt { get; set; }
    }

    public class PosModuleClass : ApiResponse
    {
        public IList<PosModuleDTO> pos_modules { get; set; }
    }
}
