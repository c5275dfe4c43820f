/*
 * Links a brand to suppliers; BrandSupplierClass wraps the list and declares its own total_count,
 * which hides the one inherited from ApiResponse.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class BrandSupplierDTO
    {
        public int brandId { get; set; }
        public string supplierIds { get; set; }
        public int supplierId { get; set; }
    }
    public class BrandSupplierClass : ApiResponse
    {
        public int total_count { get; set; }
        public IList<BrandSupplierDTO> brandsuppliers { get; set; }
    }
}
