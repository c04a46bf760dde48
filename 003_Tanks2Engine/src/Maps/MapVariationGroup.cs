/*
 * Groups a list of alternative map variations.
 */
namespace Tanks2Engine.Maps
{
    using System.Collections.Generic;

    public class MapVariationGroup
    {
        public List<MapVariation> Variations { get; set; }
    }
}
