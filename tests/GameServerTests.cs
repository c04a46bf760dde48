using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using NetworkTypes;
using Newtonsoft.Json;
using Tanks2Server;
using Xunit;

namespace Tanks2Tests
{
    public class GameServerTests
    {
        private static T Post<T>(GameServer server, string api, RequestBase request)
        {
            using (var client = new HttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                var response = client.PostAsync(server.Address + "api/" + api, content).Result;
                return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void AMovePlayedIsFetchedBackByTheOpponent()
        {
            var server = new GameServer(0);
            server.Start();
            try
            {
                var unknown = Post<ProvisionResponse>(server, "users/provision", new ProvisionRequest { EmailAddress = "a@example.com" });
                Assert.Equal((int)ResponseCode.UserDoesNotExist, unknown.ResponseCode);
                var a = Post<ProvisionResponse>(server, "users/provision", new ProvisionRequest { EmailAddress = "a@example.com", DisplayName = "Alice" });
                var b = Post<ProvisionResponse>(server, "users/provision", new ProvisionRequest { EmailAddress = "b@example.com", DisplayName = "Bob" });

                var created = Post<NewGameResponse>(server, "games/creategame", new NewGameRequest { CreatorUserId = a.UserId, OtherEmail = "B@example.com", MapName = "Map", GameState = "{\"Units\":[]}" });
                var played = Post<PlayMoveResponse>(server, "games/playmove", new PlayMoveRequest
                {
                    PlayerId = a.UserId,
                    GameId = created.Summary.GameId,
                    MoveNumber = 0,
                    Actions = new List<string> { "{\"__type\":\"BoostPowerAction:#NetworkTypes.Actions\"}" },
                    FinalState = "{\"Units\":[{\"Hp\":9}]}",
                });
                Assert.Equal((int)ResponseCode.OK, played.ResponseCode);

                var fetched = Post<FetchGameResponse>(server, "games/fetchgame", new FetchGameRequest { UserId = b.UserId, GameId = created.Summary.GameId });
                Assert.Equal((int)ResponseCode.OK, fetched.ResponseCode);
                Assert.Equal(1, fetched.Summary.PlayerIndex);
                Assert.Equal(1, fetched.Summary.MoveNumber);
                Assert.Equal("Alice", fetched.Summary.OpponentName);
                Assert.Equal("{\"Units\":[]}", fetched.PreviousState);
                Assert.Equal("{\"Units\":[{\"Hp\":9}]}", fetched.CurrentState);
                Assert.Single(fetched.PreviousActions);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
