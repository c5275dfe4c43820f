/*
 * Wraps a list of ProductUnitDTO as product_units on an ApiResponse-derived type; the list starts
 * null until assigned.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class ProductUnitClass : ApiResponse
    {
        private IList<ProductUnitDTO> productUnits;

        public IList<ProductUnitDTO> product_units
        {
            get
            {
                return productUnits; 
            }

            set
            {
                productUnits = value;
            }
        }

        public ProductUnitClass()
        {

        }
    }
}
