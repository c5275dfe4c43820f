/*
 * Carries stock levels as per-product entries with a status and message, listed in one response
 * type, or as a single quantity in another.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class ProductStockDTO
    {
        public double stockQuantity { get; set; }
        public int productId { get; set; }
        public string productNumber { get; set; }
        public bool status { get; set; }
        public string message { get; set; }
    }
    public class AllProductStockClass : ApiResponse
    {
        public IList<ProductStockDTO> product_stock_info { get; set; }
    }
    public class ProductStockClass : ApiResponse
    {
        public decimal stockQuantity { get; set; }
    }
}
