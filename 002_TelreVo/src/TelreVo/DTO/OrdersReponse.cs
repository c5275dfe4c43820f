using System;

namespace TelreVo.DTO
{
    public class OrdersReponse : ApiResponse
    {
        private Guid ouuid;

        public Guid orderUuid
        {
            get { return ouuid; }
            set { ouuid = value; }
        }

        public OrdersReponse()
        {

        }
    }
}
