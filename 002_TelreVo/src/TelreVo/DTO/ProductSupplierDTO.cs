/*
 * Pairs product ids with supplier ids, one link per row, and lists them with a separate
 * total_count.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class ProductSupplierDTO
    {
        public int ProductId { get; set; }
        public int supplierId { get; set; }
    }
    public class ProductSupplierClass
    {
        public int total_count { get; set; }
        public IList<ProductSupplierDTO> productsupplier { get; set; }
    }
}
