/*
 * Per-tile sprite layers: ground, detail overlay, top object and cliff edges, filled in by
 * MapRenderer.
 */
using System.Collections.Generic;
using Tanks2WP8.Core.Sprites;

namespace Tanks2WP8.Maps
{
    public class MapTileData
    {
        public Sprite Sprite { get; set; }
        public Sprite DetailSprite { get; set; }
        public Sprite TopSprite { get; set; }
        public List<Sprite> CliffSprites { get; set; }
    }
}
