/*
 * Two plain data holders: one wraps a list of CashSettlementDTO items, and the other adds an
 * integer cashSettlementId to ApiResponse. Neither contains logic.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class CashSettlementListClass
    {
        private IList<CashSettlementDTO> _cashSettlementData;

        public IList<CashSettlementDTO> cashSettlementData { get => _cashSettlementData; set => _cashSettlementData = value; }
    }

    public class CashSettlementReponse : ApiResponse
    {
        private int _cashSettlementId;
        public int cashSettlementId { get => _cashSettlementId; set => _cashSettlementId = value; }
    }
}
