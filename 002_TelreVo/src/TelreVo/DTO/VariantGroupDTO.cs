/*
 * Holds one variant group: its id, name, active and deleted flags, and nullable creation and
 * update timestamps.
 */
using System;

namespace TelreVo.DTO
{
    public class VariantGroupDTO
    {
        public int variantGroupId { get; set; }
        public string variantGroupName { get; set; }
        public bool isActive { get; set; }
        public bool isDeleted { get; set; }
        public Nullable<DateTime> createdAt { get; set; }
        public Nullable<DateTime> updatedAt { get; set; }
    }
}
