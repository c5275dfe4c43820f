/*
 * Wraps a list of SupplierDTO as suppliers on an ApiResponse-derived type; the list is null until
 * assigned.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class SupplierClass : ApiResponse
    {
        private IList<SupplierDTO> supplierList;

        public IList<SupplierDTO> suppliers
        {
            get 
            {
                return supplierList; 
            }

            set 
            {
                supplierList = value;
            }
        }

        public SupplierClass()
        {

        }
    }
}
