/*
 * Maps product ids to printer ids, one pair per row, and lists them with a separately set
 * total_count.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class ProductPrinterDTO
    {
        public int ProductPrinterId { get; set; }
        public int ProductId { get; set; }
        public int printerId { get; set; }
    }
    public class ProductPrinterClass
    {
        public int total_count { get; set; }
        public IList<ProductPrinterDTO> ProductPrinters { get; set; }
    }
}
