/*
 * Wraps a list of SupplierContactPersonDTO as supplier_contact_persons on an ApiResponse-derived
 * type; the empty constructor leaves that list null, so callers must check before enumerating.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class SupplierContactPersonClass : ApiResponse
    {
        private IList<SupplierContactPersonDTO> supplierContactPersons;

        public IList<SupplierContactPersonDTO> supplier_contact_persons
        {
            get
            {
                return supplierContactPersons; 
            }

            set
            {
                supplierContactPersons = value;
            }
        }

        public SupplierContactPersonClass()
        {

        }
    }
}
