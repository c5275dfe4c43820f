using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class SupplierClass : ApiResponse
    {
        private IList<SupplierDTO> supplierDto;

        public IList<SupplierDTO> suppliers
        {
            get 
            {
                return supplierDto; 
            }

            set 
            {
                supplierDto = value;
            }
        }

        public SupplierClass()
        {

        }
    }
}
