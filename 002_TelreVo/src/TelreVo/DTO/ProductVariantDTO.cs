/*
 * Ties a product to one variant value, group and status per row; ProductDTO nests these records,
 * and a wrapper lists them with total_count.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class ProductVariantDTO
    {
        public int productVariantId { get; set; }
        public int productId { get; set; }
        public int variantValueId { get; set; }
        public int statusId { get; set; }
        public int variantGroupId { get; set; }
    }
    public class ProductVariantClass
    {
        public int total_count { get; set; }
        public IList<ProductVariantDTO> product_variants { get; set; }
    }
}
