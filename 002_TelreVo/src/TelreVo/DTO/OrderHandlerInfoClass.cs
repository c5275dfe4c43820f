
/*
 * Wraps one OrderDTO, exposed as order_handling_info, on a type derived from ApiResponse; the
 * empty constructor leaves it null until assigned.
 */
namespace TelreVo.DTO
{
    public class OrderHandlerInfoClass : ApiResponse
    {
        private OrderDTO orderHandlerInfo;

        public OrderDTO order_handling_info
        {
            get { return orderHandlerInfo; }
            set { orderHandlerInfo = value; }
        }

        public OrderHandlerInfoClass()
        {

        }
    }
}
