/*
 * Pairs a Weight with a list of variation points, each giving terrain at a position.
 */
namespace Tanks2Engine.Maps
{
    using System.Collections.Generic;

    public class MapVariation
    {
        public int Weight { get; set; }

        public List<MapVariationPoint> VariationPoints { get; set; }
    }
}
