/*
 * Pairs a printers list with a separate total_count and, unlike most wrappers here, does not
 * derive from ApiResponse.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class PrinterClass
    {
        /// <summary>
        /// Not derived from the list: with three printers assigned and no count set, total_count
        /// still reads 0.
        /// </summary>
        private int totalCount;
        private IList<PrinterDTO> printerList;

        public int total_count
        {
            get
            {
                return totalCount; 
            }

            set
            {
                totalCount = value;
            }
        }

        public IList<PrinterDTO> printers
        {
            get
            {
                return printerList; 
            }

            set
            {
                printerList = value;
            }
        }

        public PrinterClass()
        {

        }
    }
}
