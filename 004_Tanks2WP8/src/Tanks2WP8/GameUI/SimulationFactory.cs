/*
 * Chooses the animation that plays out one game action on the map, using the action's runtime
 * type. It compares the turn's current player with the local player index to decide whether the
 * opponent is acting. It creates a control for a newly bought unit before animating the purchase,
 * and plays the "Power" sound for boosts and every perk path. It returns null when no type matches
 * or when building the simulation throws.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MelneLor.Sounds;
using MelneLor.Controls;
using MelneLor.Animations;
using MelneLor.Misc;
using Tanks2Engine.Actions;
using Tanks2Engine.Units;
using Tanks2Engine.Game;
using Tanks2Engine.Utilities;

namespace Tanks2WP8.GameUI
{
    public static class SimulationFactory
    {
        public static IAnimation GetSimulation(Tanks2Engine.Actions.GameAction action, MapControl map,
            TurnBuilder turnBuilder, int playerIndex, HudControl hud)
        {
            // True when the player whose turn is being built is not the local player; boost and
            // perk simulations take this flag.
            bool isOpponentTurn = turnBuilder.CurrentPlayer != playerIndex;
            IAnimation simulation = null;
            try
            {
                if (action is MoveUnitAction)
                {
                    var moveUnitAction = action as MoveUnitAction;
                    // The unit must already have a control on the map, looked up by the action's
                    // unit id.
                    simulation = new Simulations.MoveUnitSimulation(map.FindUnitControl(moveUnitAction.UnitId), turnBuilder, moveUnitAction, map, turnBuilder.CurrentPlayer, playerIndex, hud);
                    
                }
                else if (action is BuyAction)
                {
                    var buyAction = action as BuyAction;
                    // A control for the bought unit is created up front, owned by the current
                    // player, with the id and position from the action.
                    var unitControl = map.CreateUnitControl(turnBuilder, playerIndex, turnBuilder.Game, new Unit(buyAction.UnitType, turnBuilder.CurrentPlayer)
                        {
                            Id = buyAction.UnitId,
                            Position = buyAction.Position
                        });

                    // The power earned is computed from the turn builder when the simulation is
                    // created.
                    simulation = new Simulations.BuyUnitSimulation(unitControl, turnBuilder.CurrentPlayer, 
                        playerIndex, buyAction.GetPowerEarned(turnBuilder), hud, map);
                }
                else if (action is BoostPowerAction)
                {
                    SoundManager.Instance.PlayEffect("Power");
                    simulation = new Simulations.BoostPowerSimulation(map.Screen, hud, map, isOpponentTurn);
                }
                else
                {
                    //all perk actions fall through here
                    SoundManager.Instance.PlayEffect("Power");
                    if (action is AirStrikePerkAction)
                    {
                        // Air strike is the only perk simulation that also receives the local
                        // player index.
                        simulation = new Simulations.AirStrikePerkSimulation(map.Screen, (AirStrikePerkAction)action, turnBuilder, map, hud, playerIndex, isOpponentTurn);
                    }
                    else if (action is ChargePerkAction)
                    {
                        simulation = new Simulations.ChargePerkSimulation(map.Screen, (ChargePerkAction)action, turnBuilder, map, hud, isOpponentTurn);
                    }
                    else if (action is DeepStrikePerkAction)
                    {
                        simulation = new Simulations.DeepStrikePerkSimulation(map.Screen, (DeepStrikePerkAction)action, turnBuilder, map, hud, isOpponentTurn);
                    }
                    else if (action is HealPerkAction)
                    {
                        simulation = new Simulations.HealPerkSimulation(map.Screen, (HealPerkAction)action, turnBuilder, map, hud, isOpponentTurn);
                    }
                    else if (action is HoverPerkAction)
                    {
                        simulation = new Simulations.HoverPerkSimulation(map.Screen, (HoverPerkAction)action, turnBuilder, map, hud, isOpponentTurn);
                }
                else if (action is MagnetPerkAction)
                    {
                        simulation = new Simulations.MagnetPerkSimulation(map.Screen, (MagnetPerkAction)action, turnBuilder, map, hud, isOpponentTurn);
                }
                else if (action is WeaponsFreePerkAction)
                    {
                        simulation = new Simulations.WeaponsFreePerkSimulation(map.Screen, (WeaponsFreePerkAction)action, turnBuilder, map, hud, isOpponentTurn);
                }
            }
            }
            catch // a hack for nulls, but nulls will cause a crash anyway, just a matter of timing
            {
            }

            // The variable is assigned only after a constructor completes, so a throwing
            // constructor leaves null here as well.
            return simulation;
        }
    }
}
