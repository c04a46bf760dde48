/*
 * Works out where a unit can move on the map and how it gets there, by building a per-tile cost
 * grid and running a shortest-path search over it. Each public entry point picks a cost grid, with
 * or without enemy blockers, and a range, with or without the active perk. It then calls FindMoves
 * and asks only for the outputs it needs: a set of reachable tiles, a grid of arrival directions,
 * or a table of path costs. FindPath reads the direction grid backwards to rebuild a route. Player
 * perks, the turn's active perk and GameConfig feed the range, so results depend on whose turn it
 * is.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

using Tanks2Engine.Maps;
using Tanks2Engine.Perks;
using Tanks2Engine.Config;
using Tanks2Engine.Game;
namespace Tanks2Engine.Units
{
    public static class MovementLogic
    {
        public static MovementDirection[,] CalculateMoveMap(TurnBuilder turnBuilder, Unit unit)
        {
            // Enemy units count as blockers here, and the range includes Charge only for a unit of
            // the current player while Charge is in effect this turn.
            int[,] movementCosts = CalculateMovementCosts(unit, turnBuilder.Game, true);
            int movementRange = GetMovementRange(unit, turnBuilder, true);

            MovementDirection[,] directions = new MovementDirection[turnBuilder.Game.Map.Width, turnBuilder.Game.Map.Height];
            // FindMoves skips any output passed as null, so only the direction grid is filled
            // here.
            MapPositionSet possibleMoves = null;
            Dictionary<MapPosition, int> distances = null;
            FindMoves(movementCosts, unit.Position, movementRange, ref possibleMoves, ref directions, ref distances);
            // Unreached tiles stay None and the start is Origin. Every other tile holds the step
            // used to enter it on a cheapest path, which FindPath relies on.
            return directions;
        }

        public static MapPositionSet CalculatePossibleMoves(TurnBuilder turnBuilder, Unit unit)
        {
            int[,] movementCosts = CalculateMovementCosts(unit, turnBuilder.Game, true);
            int movementRange = GetMovementRange(unit, turnBuilder, true);

            MapPositionSet possibleMoves = turnBuilder.Game.Map.GetPositionSet();
            MovementDirection[,] directions = null;
            Dictionary<MapPosition, int> distances = null;
            // The returned set includes the unit's own tile, because FindMoves always adds the
            // start position.
            FindMoves(movementCosts, unit.Position, movementRange, ref possibleMoves, ref directions, ref distances);
            return possibleMoves;
        }

        public static MapPositionSet FindFuturePotentialMoves(TurnBuilder turnBuilder, Unit unit)
        {
            // Passing false blocks only units with owner -1, so enemy units are treated as
            // passable when predicting reach beyond this turn.
            int[,] movementCosts = CalculateMovementCosts(unit, turnBuilder.Game, false);

            MapPositionSet possibleMoves = turnBuilder.Game.Map.GetPositionSet();
            MovementDirection[,] directions = null;
            Dictionary<MapPosition, int> distances = null;

            int movementRange = GetMovementRange(unit, turnBuilder, false);
            // Charge is applied on top of GetMovementRange, which leaves out the active perk here.
            // The multiplier is then used once.
            if (turnBuilder.Game.PlayerStats[unit.Owner].ActivePerk == ActivePerk.Charge)
                movementRange = (int)(GameConfig.Instance.ChargeMovementMultiplier * movementRange);

            FindMoves(movementCosts, unit.Position, movementRange, ref possibleMoves, ref directions, ref distances);
            return possibleMoves;
        }

        /// <summary>
        /// Create cost map of terrain at source position.
        /// Each entry is movement cost of move onto that spot, except
        /// occupied spots are given 10 cost.
        /// </summary>
        /// <param name="turnBuilder"></param>
        /// <param name="unitType"></param>
        /// <param name="fromPosition"></param>
        /// <returns></returns>
        public static Dictionary<MapPosition, int> ComputeStandardDistanceMap(TurnBuilder turnBuilder, UnitType unitType, MapPosition fromPosition)
        {
            int width = turnBuilder.Game.Map.Width;
            int height = turnBuilder.Game.Map.Height;

            int[,] movementCosts = new int[width, height];

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // UnitFlags.None is used instead of a real unit's flags, so the result depends
                    // only on the unit type and the terrain.
                    movementCosts[x, y] = UnitInfo.GetMovementCost(unitType, turnBuilder.Game.Map[x, y], UnitFlags.None);
                }
            }

            // Only units with owner -1 raise the cost, to 10 per tile, and only for non-flying
            // types. Other units leave the terrain cost unchanged.
            if (UnitInfo.GetUnitInfo(unitType).MoveType != UnitMoveType.Flying)
            {
                foreach (var unit in turnBuilder.Game.Units)
                {
                    // sense dummy unit
                    if (unit.Owner == -1)
                    {
                        movementCosts[unit.Position.X, unit.Position.Y] = 10;
                    }
                }
            }

            MovementDirection[,] directions = null;
            MapPositionSet possibleMoves = null;
            Dictionary<MapPosition, int> distances = new Dictionary<MapPosition, int>();
            // A range of 98 keeps paths below the 99 that FindMoves uses to mark a tile as never
            // queued. Tiles missing from the returned dictionary were not reachable within that
            // bound.
            FindMoves(movementCosts, fromPosition, 98, ref possibleMoves, ref directions, ref distances);

            return distances;
        }

        public static int GetMovementRange(Unit unit, TurnBuilder turnBuilder, bool includeActivePerk)
        {
            UnitInfo unitInfo = UnitInfo.GetUnitInfo(unit.Type);

            // active perk
            float chargeMovementMultiplier = 1;
            if (includeActivePerk
                && unit.Owner == turnBuilder.CurrentPlayer
                && turnBuilder.ActivePerkInEffect == ActivePerk.Charge)
            {
                chargeMovementMultiplier = GameConfig.Instance.ChargeMovementMultiplier;
            }
            
            // The speed boost is added before the Charge multiplier, and the product is truncated.
            // For example, MoveRange 4, a boost of 1 and a multiplier of 1.5 give (int)(1.5 * 5) =
            // 7.
            return (int)(chargeMovementMultiplier * (unitInfo.MoveRange
                + (turnBuilder.Game.PlayerStats[unit.Owner].PassivePerk == PassivePerk.SpeedBoost || turnBuilder.Game.PlayerStats[unit.Owner].PassivePerk == PassivePerk.All
                ? GameConfig.Instance.SpeedBoostMovementModifier
                : 0)));
        }

        private static int[,] CalculateMovementCosts(Unit unit, GameData game, bool includeEnemies)
        {
            int width = game.Map.Width;
            int height = game.Map.Height;

            int[,] movementCosts = new int[width, height];

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    movementCosts[x, y] = UnitInfo.GetMovementCost(unit.Type, game.Map[x, y], unit.Flags);
                }
            }

            // non-flying units can't pass through enemies
            if (UnitInfo.GetUnitInfo(unit.Type).MoveType != UnitMoveType.Flying)
            {
                // Hover units, like flying ones, get no blockers at all and can pass over other
                // units.
                if (!unit.Flags.HasFlag(UnitFlags.Hover))
                {
                    foreach (var otherUnit in game.Units)
                    {
                        if (otherUnit.Owner != unit.Owner)
                        {
                            // Units of the same owner never block. A cost of 99 makes any step
                            // onto the tile exceed a range below 99, so such tiles are neither
                            // entered nor passed through.
                            if (includeEnemies || otherUnit.Owner == -1)
                                movementCosts[otherUnit.Position.X, otherUnit.Position.Y] = 99;
                        }
                    }
                }
            }

            return movementCosts;
        }
        
        public static List<MovementDirection> FindPath(TurnBuilder turnBuilder, Unit unit, MapPosition dest)
        {
            List<MovementDirection> path = new List<MovementDirection>();
            // The path uses the same blockers and range as CalculateMoveMap, so a destination
            // outside the unit's reach gives no path.
            var moveMap = MovementLogic.CalculateMoveMap(turnBuilder, unit);

            // An unreachable destination holds None, so the loop ends at once and returns an empty
            // list. Reaching Origin stops the walk at the unit's start.
            while (moveMap[dest.X, dest.Y] != MovementDirection.None && moveMap[dest.X, dest.Y] != MovementDirection.Origin)
            {
                path.Add(moveMap[dest.X, dest.Y]);

                // strategy for finding original is to check the opposite direction from whence we came
                switch (moveMap[dest.X, dest.Y])
                {
                    case MovementDirection.Down:
                        dest = new MapPosition(dest.X, dest.Y - 1);
                        break;
                    case MovementDirection.Left:
                        dest = new MapPosition(dest.X + 1, dest.Y);
                        break;
                    case MovementDirection.Right:
                        dest = new MapPosition(dest.X - 1, dest.Y);
                        break;
                    case MovementDirection.Up:
                        dest = new MapPosition(dest.X, dest.Y + 1);
                        break;
                    default:
                        break;
                }
            }
            // Steps were collected from the destination back toward the start. If the map reads Up
            // at the destination and Left at the tile before it, reversing gives [Left, Up] in
            // travel order.
            path.Reverse();

            return path;
        }

        /// <summary>
        /// Find all possible moves from the map movement cost state (which takes into account other units) and
        /// starting position
        /// </summary>
        /// <param name="movementCosts">Cost per tile to move on it.</param>
        /// <param name="startPosition">Position that the unit starts from</param>
        /// <param name="movementRange">How far the unit can move until they run out of energy</param>
        /// <param name="possibleMoves">Output of all the possible moves to make</param>
        /// <param name="directions">Direction to point arrows for fluid ui</param>
        /// <param name="distances">Cost of each tile total from moving to that position</param>
        public static void FindMoves(int[,] movementCosts, MapPosition startPosition, int movementRange, ref MapPositionSet possibleMoves, ref MovementDirection[,] directions, ref Dictionary<MapPosition, int> distances)
        {
            // Dijkstra-style search: it repeatedly settles the queued tile with the lowest total
            // cost and relaxes its four neighbours through ConsiderMove. The cost of a step is the
            // cost of the tile being entered, so the start tile's own cost never counts.
            int width = movementCosts.GetLength(0);
            int height = movementCosts.GetLength(1);

            // position to be visited, stores distance so far
            List<Movement> toVisit = new List<Movement>();
            toVisit.Add(new Movement
            {
                DistanceTraveled = 0,
                Position = startPosition
            });

            // distance map, in this case stores temporary minimum distance to each spot
            int[,] dist = new int[width, height];

            // initialize stuff
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // 99 here means never queued. ConsiderMove uses it to choose between adding a
                    // new queue entry and replacing an existing one.
                    dist[x, y] = 99;
                }
            }

            if (directions != null)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        directions[x, y] = MovementDirection.None;
                    }
                }

                directions[startPosition.X, startPosition.Y] = MovementDirection.Origin;
            }

            if (possibleMoves != null)
            {
                possibleMoves.Add(startPosition);
            }

            // process all entries
            while (toVisit.Count > 0)
            {
                // find the cheapest or "nearest" path to visit
                int minIndex = 0;
                // Linear scan for the minimum; because the comparison is strict, ties go to the
                // earliest queued entry.
                for (int i = 1; i < toVisit.Count; i++)
                {
                    if (toVisit[i].DistanceTraveled < toVisit[minIndex].DistanceTraveled)
                        minIndex = i;
                }

                // visit it
                Movement visiting = toVisit[minIndex];
                toVisit.RemoveAt(minIndex);
                // Setting dist to 0 marks the tile as settled. While costs are not negative, any
                // later candidate has a distance of at least 0, so ConsiderMove's >= test rejects
                // it and the tile is never queued again.
                dist[visiting.Position.X, visiting.Position.Y] = 0;
                if (possibleMoves != null)
                    possibleMoves.Add(visiting.Position);
                if (distances != null)
                    distances[visiting.Position] = visiting.DistanceTraveled;

                // Left and Right change X, Up is Y-1 and Down is Y+1, matching the reverse steps
                // taken in FindPath.
                if (visiting.Position.X > 0)
                {
                    Movement left = new Movement
                    {
                        Position = new MapPosition { X = visiting.Position.X - 1, Y = visiting.Position.Y },
                        DistanceTraveled = visiting.DistanceTraveled + movementCosts[visiting.Position.X - 1, visiting.Position.Y]
                    };
                    ConsiderMove(movementRange, directions, width, toVisit, dist, left, MovementDirection.Left);
                }

                if (visiting.Position.X < width - 1)
                {
                    Movement right = new Movement
                    {
                        Position = new MapPosition { X = visiting.Position.X + 1, Y = visiting.Position.Y },
                        DistanceTraveled = visiting.DistanceTraveled + movementCosts[visiting.Position.X + 1, visiting.Position.Y]
                    };
                    ConsiderMove(movementRange, directions, width, toVisit, dist, right, MovementDirection.Right);
                }

                if (visiting.Position.Y > 0)
                {
                    Movement up = new Movement
                    {
                        Position = new MapPosition { X = visiting.Position.X, Y = visiting.Position.Y - 1 },
                        DistanceTraveled = visiting.DistanceTraveled + movementCosts[visiting.Position.X, visiting.Position.Y - 1]
                    };
                    ConsiderMove(movementRange, directions, width, toVisit, dist, up, MovementDirection.Up);
                }

                if (visiting.Position.Y < height - 1)
                {
                    Movement down = new Movement
                    {
                        Position = new MapPosition { X = visiting.Position.X, Y = visiting.Position.Y + 1 },
                        DistanceTraveled = visiting.DistanceTraveled + movementCosts[visiting.Position.X, visiting.Position.Y + 1]
                    };
                    ConsiderMove(movementRange, directions, width, toVisit, dist, down, MovementDirection.Down);
                }
            }
        }

        /// <summary>
        /// Private helper function to reduce copy/paste of move computation algorithm.
        /// </summary>
        /// <param name="movementRange">Unit's max movement.</param>
        /// <param name="directions">Track directions for path determination.</param>
        /// <param name="width">Length of significant map dimension.</param>
        /// <param name="toVisit">Where the algorithm still has to check.</param>
        /// <param name="dist">Min distances from origin.</param>
        /// <param name="moveToConsider">Move to check to check.</param>
        /// <param name="direction">The way we came at that sucker.</param>
        private static void ConsiderMove(int movementRange, MovementDirection[,] directions, int width, List<Movement> toVisit, int[,] dist, Movement moveToConsider, MovementDirection direction)
        {
            // With a range of 3, a tile reached at cost 2 can step onto a cost-1 neighbour (total
            // 3, accepted because the test is strict) but not onto a cost-2 neighbour (total 4,
            // rejected).
            if (moveToConsider.DistanceTraveled > movementRange)
                return;

            // An equal cost is also rejected, so the first path found to a tile keeps its
            // direction. Settled tiles, with dist 0, always fail here.
            if (moveToConsider.DistanceTraveled >= dist[moveToConsider.Position.X, moveToConsider.Position.Y])
                return;

            // remove the "unvisited" node if we are visiting it, but for someone not "infinity," replace the old node
            if (dist[moveToConsider.Position.X, moveToConsider.Position.Y] == 99)
            {
                toVisit.Add(moveToConsider);
            }
            else
            {
                // Movement is a struct, so the list holds copies, and the queued entry has to be
                // overwritten in place to lower its cost.
                for (int i = 0; i < toVisit.Count; i++)
                {
                    if (toVisit[i].Position.X == moveToConsider.Position.X
                        && toVisit[i].Position.Y == moveToConsider.Position.Y)
                    {
                        toVisit[i] = moveToConsider;
                    }
                }
            }

            // found a shorter path to get here, use it
            dist[moveToConsider.Position.X, moveToConsider.Position.Y] = moveToConsider.DistanceTraveled;

            // This records the last step of the current cheapest path and overwrites any earlier
            // direction for the tile.
            if (directions != null)
                directions[moveToConsider.Position.X, moveToConsider.Position.Y] = direction;
        }

        /// <summary>
        /// Queue entry that pairs a tile with the total cost of reaching it; CompareTo orders
        /// entries by that cost.
        /// </summary>
        struct Movement : IComparable
        {
            public MapPosition Position { get; set; }

            public int DistanceTraveled { get; set; }

            public int CompareTo(object obj)
            {
                return this.DistanceTraveled.CompareTo(((Movement)obj).DistanceTraveled);
            }
        }
    } // class MovementLogic
} // namespace Tanks2Engine.Units
