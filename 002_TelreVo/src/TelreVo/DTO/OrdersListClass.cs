/*
 * Holds a list of OrderDTO in orderData; unlike the sibling wrappers it does not derive from
 * ApiResponse, and the list starts null.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class OrdersListClass
    {
        private IList<OrderDTO> orderDatas;

        public IList<OrderDTO> orderData
        {
            get { return orderDatas; }
            set { orderDatas = value; }
        }

        public OrdersListClass()
        {

        }
    }
}
