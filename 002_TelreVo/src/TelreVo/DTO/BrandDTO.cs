/*
 * Carries one brand's data; supplierIds is a single string rather than a list, and the timestamps
 * are nullable so a missing value stays null.
 */
using System;

namespace TelreVo.DTO
{
    public class BrandDTO
    {
        public int brandId { get; set; }
        public string brandName { get; set; }
        public string supplierIds { get; set; }
        public string note { get; set; }
        public bool isActive { get; set; }
        public bool isDeleted { get; set; }
        public DateTime? createdAt { get; set; }
        public DateTime? updatedAt { get; set; }
    }
}
