/*
 * Holds data for tile groups: TileGroupDTO describes one group, with its name, X and Y byte
 * values, colour and default flag, and TileGroupClass carries a list of them in tile_group on an
 * ApiResponse.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class TileGroupDTO
    {
        public short tileGroupId { get; set; }
        public string tileGroupName { get; set; }
        public byte tileGroupX { get; set; }
        public byte tileGroupY { get; set; }
        public string color { get; set; }
        public bool isDefault { get; set; }
        public Nullable<DateTime> createdAt { get; set; }
        public Nullable<DateTime> updatedAt { get; set; }
    }

    public class TileGroupClass: ApiResponse
   {
        public IList<TileGroupDTO> tile_group { get; set; }
    }
}
