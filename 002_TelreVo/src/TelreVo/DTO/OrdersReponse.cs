/*
 * Carries a single order Guid on an ApiResponse-derived type; if never assigned, orderUuid reads
 * as default(Guid).
 */
using System;

namespace TelreVo.DTO
{
    public class OrdersReponse : ApiResponse
    {
        private Guid _orderUuid;

        public Guid orderUuid
        {
            get { return _orderUuid; }
            set { _orderUuid = value; }
        }

        public OrdersReponse()
        {

        }
    }
}
