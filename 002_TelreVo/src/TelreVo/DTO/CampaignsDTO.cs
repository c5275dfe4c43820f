/*
 * Describes campaigns and their per-product pricing. CampaignsDTOClass wraps a list of
 * CampaignsDTO, and each campaign holds a list of CampaignsProductDetailsDTO with VAT and price
 * values for standard and takeaway sale.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class CampaignsDTO
    {
        public int campaignId { get; set; }
        public string name { get; set; }
        public DateTime startAt { get; set; }
        public DateTime endAt { get; set; }
        public DateTime createdAt { get; set; }
        public DateTime updatedAt { get; set; }
        public bool isActive { get; set; }
        public bool isDeleted { get; set; }
        public IList<CampaignsProductDetailsDTO> campaign_product_details { get; set; }
    }

    public class CampaignsDTOClass : ApiResponse
    {
        public IList<CampaignsDTO> campaigns { get; set; }
        /// <summary>
        /// Redeclares total_count, hiding ApiResponse's member of the same name, so code reading
        /// through the base type sees the other property.
        /// </summary>
        public int total_count { get; set; }
    }

    public class CampaignsProductDetailsDTO
    {
        public int productId { get; set; }
        public decimal vatrateMultiplier { get; set; }
        public decimal vatratePercent { get; set; }
        public decimal productPriceExclVat { get; set; }
        public decimal productPriceInclVat { get; set; }
        public bool isTakeaway { get; set; }
        /// <summary>
        /// Takeaway values are nullable, so they can stay null, while the standard prices default
        /// to zero when absent.
        /// </summary>
        public decimal? takeawayVatrateMultiplier { get; set; }
        public decimal? takeawayVatratePercent { get; set; }
        public decimal? takeawayPriceExclVat { get; set; }
        public decimal? takeawayPriceInclVat { get; set; }
        /// <summary>
        /// Held as a string, unlike the bool isActive below.
        /// </summary>
        public string productIsActive { get; set; }
        public bool isActive { get; set; }
    }
}
