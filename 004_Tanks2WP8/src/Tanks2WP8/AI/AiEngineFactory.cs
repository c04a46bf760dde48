/*
 * AiEngineFactory builds an AI player by loading a text asset of weights, chosen by the map's base
 * name and the player's number. It wraps those weights in a WeightSet and passes them to AiEngine
 * together with the skill level.
 */
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Tanks2Engine.AI;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2WP8.Platform;

namespace Tanks2WP8.AI
{
	public static class AiEngineFactory
	{
		public static AiEngine GetAiEngine(GameData game, int playerIndex, AiSkillLevel skillLevel)
		{
		    // Reading .Result blocks until the file has been read. Any failure comes out wrapped
		    // in an AggregateException.
		    string weightData = GetWeightData(game, playerIndex).Result;
			var weightSet = new WeightSet(weightData);
            AiEngine aiEngine = new AiEngine(game, weightSet, skillLevel);
			return aiEngine;
		}

		public static async Task<string> GetWeightData(GameData game, int playerIndex)
		{
			string map_name = MapManager.Instance.GetBaseName(game.Map.CanonicalName);
			// The player index is shown counting from 1. For example, index 0 on base name Desert
			// gives Content/AI/Desert1.txt. InvariantCulture keeps the digits the same whatever
			// the device locale.
			string asset_name = "Content/AI/" + map_name + (playerIndex + 1).ToString(CultureInfo.InvariantCulture) + ".txt";
			using (StreamReader reader = await PlatformDependencies.Settings.GetLocalContent(asset_name))
				return reader.ReadToEnd();
		}
	}
}
