/*
 * Carries one user's turnover and VAT amounts for a cash settlement, identified by settlement id
 * and user id, and has no behaviour.
 */
namespace TelreVo.DTO
{
    public class UserTurnoverDTO
    {
        private int _cashSettlementId;
        private int _userId;
        private string _name;
        /// <summary>
        /// Nullable, so a missing amount stays null rather than zero. Sums over these values must
        /// handle null.
        /// </summary>
        private decimal? _turnoverExclVat;
        private decimal? _vat;

        public int cashSettlementId { get => _cashSettlementId; set => _cashSettlementId = value; }
        public int userId { get => _userId; set => _userId = value; }
        public string name { get => _name; set => _name = value; }
        public decimal? turnoverExclVat { get => _turnoverExclVat; set => _turnoverExclVat = value; }
        public decimal? vat { get => _vat; set => _vat = value; }
    }
}
