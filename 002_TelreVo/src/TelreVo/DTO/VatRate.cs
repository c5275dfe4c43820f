/*
 * Describes one VAT rate and a response that carries a list of them under vat_rates. The DTO keeps
 * title, percent, multiplier and status flags as independent fields that callers fill in.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class VatRateDTO
    {
        /// <summary>
        /// A byte id limits rate ids to the range 0 to 255.
        /// </summary>
        byte _vatRateId;
        string _vatRateTitle;
        float _vatRatePercent;
        /// <summary>
        /// Set separately from vatRatePercent; nothing in this class derives one value from the
        /// other.
        /// </summary>
        float _vatRateMultiplier;
        bool _isDefault;
        bool _isActive;
        bool _isDeleted;
        DateTime? _createdAt;
        DateTime? _updatedAt;

        public VatRateDTO() { }

        public byte vatRateId { get => _vatRateId; set => _vatRateId = value; }
        public string vatRateTitle { get => _vatRateTitle; set => _vatRateTitle = value; }
        public float vatRatePercent { get => _vatRatePercent; set => _vatRatePercent = value; }
        public float vatRateMultiplier { get => _vatRateMultiplier; set => _vatRateMultiplier = value; }
        public bool isDefault { get => _isDefault; set => _isDefault = value; }
        public bool isActive { get => _isActive; set => _isActive = value; }
        public bool isDeleted { get => _isDeleted; set => _isDeleted = value; }
        public DateTime? createdAt { get => _createdAt; set => _createdAt = value; }
        public DateTime? updatedAt { get => _updatedAt; set => _updatedAt = value; }

    }

    /// <summary>
    /// Extends ApiResponse with a single list, which stays null until assigned.
    /// </summary>
    public class VatRateClass : ApiResponse
    {
        IList<VatRateDTO> _vat_rates;
        public IList<VatRateDTO> vat_rates { get => _vat_rates; set => _vat_rates = value; }
    }
}
