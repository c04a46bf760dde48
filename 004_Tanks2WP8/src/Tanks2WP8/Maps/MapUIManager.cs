/*
 * A single shared instance stores one sprite sheet and renders a new MapUI on every GetMapUI call.
 * SetSpriteSheet has to be called before GetMapUI, because the sheet is passed on as stored.
 */
using Tanks2Engine.Maps;
using Tanks2WP8.Core.Sprites;

namespace Tanks2WP8.Maps
{
    public class MapUIManager
    {
        private static readonly MapUIManager _instance = new MapUIManager();

        public static MapUIManager Instance
        {
            get { return _instance; }
        }

        private SpriteSheet _sheet;

        public void SetSpriteSheet(SpriteSheet sheet)
        {
            _sheet = sheet;
        }

        public MapUI GetMapUI(Map map)
        {
            return MapRenderer.RenderMapUi(map, _sheet);
        }
    }
}
