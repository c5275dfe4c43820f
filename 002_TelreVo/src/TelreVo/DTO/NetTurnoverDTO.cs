/*
 * Carries a VAT rate's percent and title with two nullable amounts and a cash settlement id, and
 * has no behaviour.
 */
namespace TelreVo.DTO
{
    public class NetTurnoverDTO
    {
        private int _cashSettlementId;
        private float _vatRatePercent;
        private string _vatRateTitle;
        /// <summary>
        /// Nullable amounts stay null when unset, and adding null to a decimal? yields null.
        /// </summary>
        private decimal? _turnoverExclVat;
        private decimal? _vat;

        public int cashSettlementId { get => _cashSettlementId; set => _cashSettlementId = value; }
        public float vatRatePercent { get => _vatRatePercent; set => _vatRatePercent = value; }
        public string vatRateTitle { get => _vatRateTitle; set => _vatRateTitle = value; }
        public decimal? turnoverExclVat { get => _turnoverExclVat; set => _turnoverExclVat = value; }
        public decimal? vat { get => _vat; set => _vat = value; }
    }
}
