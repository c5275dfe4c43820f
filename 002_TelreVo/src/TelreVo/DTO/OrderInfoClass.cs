
/*
 * Same wrapper shape as the handling-info type, but the OrderDTO is exposed as order_info and
 * stays null until set.
 */
namespace TelreVo.DTO
{
    public class OrderInfoClass : ApiResponse
    {
        private OrderDTO orderInfo;

        public OrderDTO order_info
        {
            get { return orderInfo; }
            set { orderInfo = value; }
        }

        public OrderInfoClass()
        {

        }
    }
}
