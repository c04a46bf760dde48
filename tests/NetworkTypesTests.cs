using Newtonsoft.Json;
using NetworkTypes;
using Xunit;

namespace Tanks2Tests
{
    public class NetworkTypesTests
    {
        [Fact]
        public void GameStateKeepsItsPositionsThroughJson()
        {
            var state = new GameState
            {
                Units = new System.Collections.Generic.List<Unit> { new Unit { Position = new MapPosition(3, 7) } },
            };
            var back = JsonConvert.DeserializeObject<GameState>(JsonConvert.SerializeObject(state));
            Assert.Equal(3, back.Units[0].Position.X);
            Assert.Equal(7, back.Units[0].Position.Y);
        }
    }
}
