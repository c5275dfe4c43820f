/*
 * Holds one tile-product link with a decimal quantity, and TileProductClass carries a list of them
 * in tile_products; TileProductDAO.SaveTileProducts copies every field except the two timestamps.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class TileProductDTO
    {
        public Int16 tileProductId { get; set; }
        public Int16 tileId { get; set; }
        public int productId { get; set; }
        public decimal quantity { get; set; }        
        public Nullable<DateTime> createdAt { get; set; }
        public Nullable<DateTime> updatedAt { get; set; }
    }

    public class TileProductClass: ApiResponse
   {
        public IList<TileProductDTO> tile_products { get; set; }
    }
}
