/*
 * Wraps a list of TileDTO as tiles on an ApiResponse-derived type; the list starts null until
 * assigned.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class TileClass : ApiResponse
    {
        private IList<TileDTO> tilesDetails;

        public IList<TileDTO> tiles
        {
            get
            {
                return tilesDetails; 
            }

            set
            {
                tilesDetails = value;
            }
        }

        public TileClass()
        {

        }
    }
}
