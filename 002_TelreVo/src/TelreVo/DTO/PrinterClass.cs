using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class PrinterClass
    {
        private int totalCount;
        private IList<PrinterDTO> printedDto;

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
                return printedDto; 
            }

            set
            {
                printedDto = value;
            }
        }

        public PrinterClass()
        {

        }
    }
}
