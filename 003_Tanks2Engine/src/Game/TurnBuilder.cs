/*
 * Wraps the shared GameData for the current turn and answers rule questions about it: which units
 * may move, where they may go, what can be bought or captured, and who won. Actions go through
 * PlayAction, which lets each action change the game through this builder and then drops cached
 * lookups that may be stale. Two caches are kept: a per-position unit lookup, cleared after every
 * action, and per-unit-type distance maps, cleared only when the number of walls changes. Whether
 * a unit has moved is worked out by scanning the actions already played, not from a flag on the
 * unit.
 */
namespace Tanks2Engine.Game
{
	using Actions;
	using Maps;
	using Newtonsoft.Json.Linq;
	using Perks;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Units;

	public class TurnBuilder
	{
		private readonly GameData _game;
		/// <summary>
		/// For each unit type, maps every capturable position to the distance map MovementLogic
		/// computes from it; built lazily in GetDistanceMaps.
		/// </summary>
		private Dictionary<UnitType, Dictionary<MapPosition, Dictionary<MapPosition, int>>> _distanceMaps;
		/// <summary>
		/// Filled one position at a time on lookup, including null entries for empty tiles; set to
		/// null after every action.
		/// </summary>
		private Dictionary<MapPosition, Unit> _unitByPosition;

		public TurnBuilder(GameData game)
		{
			_game = game;
		}

		public void AdvanceToNextTurn(bool resign = false)
		{
			_game.AdvanceToNextTurn(resign);
		}

		public int CurrentPlayer { get { return _game.CurrentPlayer; } }
		/// <summary>
		/// With players 0 and 1 this flips the index: 1 - 0 = 1 and 1 - 1 = 0.
		/// </summary>
		public int OtherPlayer { get { return 1 - _game.CurrentPlayer; } }

		public GameData Game { get { return _game; } }

		public void PlayAction(GameAction action)
		{
			// Counted before the action so the count afterwards shows whether walls were added or
			// removed.
			int wallCount = _game.Units.Count(u => u.Type == UnitType.Wall);

			action.ApplyAction(this);

			// The unit caching gets recreated when needed.
			_unitByPosition = null;

			// If walls were removed, cached distance maps are no longer valid.
			if (wallCount != _game.Units.Count(u => u.Type == UnitType.Wall)) {
				_distanceMaps = null;
			}
		}

		public ActivePerk ActivePerkInEffect { get; set; }

		public bool IsWinner(int index)
		{
			// Player 0 wins by victory or by player 2 resigning; every other index is judged
			// against player 2's outcomes.
			if (index == 0)
				return _game.Status == GameStatus.Player1Won ||
				       _game.Status == GameStatus.Player2Resigned;

			return _game.Status == GameStatus.Player2Won ||
			       _game.Status == GameStatus.Player1Resigned;
		}

		public bool HasMovedUnit (Guid unitId)
		{
			// A unit counts as moved if any played action is a normal move or a deep strike naming
			// it.
			foreach (GameAction action in _game.ActionsPlayed) {
				MoveUnitAction moveAction = action as MoveUnitAction;

				if (moveAction != null && moveAction.UnitId == unitId) {
					return true;
				}

				DeepStrikePerkAction dsAction = action as DeepStrikePerkAction;

				if (dsAction != null && dsAction.UnitId == unitId) {
					return true;
				}
			}

			return false;
		}

		public bool CanMoveUnit(Guid unitId)
		{
			if (HasMovedUnit(unitId))
				return false;

			Unit unit = GetUnitById(unitId);
			// An unknown id gives false, and a magnetized unit cannot move even if it has not
			// moved yet.
			return unit != null && !unit.Flags.HasFlag (UnitFlags.Magnetized);
		}

		public List<Unit> GetUnitsThatCanMove()
		{
			// Each candidate scans ActionsPlayed and Units again, so cost grows with units times
			// actions.
			return _game.Units.Where(u => u.Owner == this.CurrentPlayer && this.CanMoveUnit(u.Id)).ToList();
		}

		public bool HasAirUnits(int owner)
		{
			foreach (Unit unit in _game.Units) {
				if (unit.Owner == owner && UnitInfo.GetUnitInfo(unit.Type).MoveType == UnitMoveType.Flying)
					return true;
			}

			return false;
		}

		public MapPositionSet FindPossibleMoves(Unit unit)
		{
			var map = this.Game.Map;
			MapPositionSet moves = map.GetPositionSet();

			// The unit's own tile is added first so staying put is offered; CanOccupy would reject
			// it because the unit itself stands there.
			moves.Add(unit.Position);

			MapPositionSet possibleMoves = MovementLogic.CalculatePossibleMoves(this, unit);

			foreach (MapPosition pos in possibleMoves.Positions()) {
				// CanOccupy drops tiles holding another unit and terrain this unit type cannot
				// enter.
				if (this.CanOccupy(unit.Type, pos)) {
					moves.Add(pos);
				}
			}

			return moves;
		}

		public int CountUnitsOfType(UnitType type)
		{
			int count = 0;

			foreach (Unit unit in _game.Units) {
				// Only the current player's units count, so MaxCount limits each player
				// separately.
				if (unit.Type == type && unit.Owner == CurrentPlayer)
					++count;
			}

			return count;
		}

		public bool CanBuyUnitOfType(UnitType type)
		{
			UnitInfo info = UnitInfo.GetUnitInfo(type);

			if (_game.PlayerStats[this.CurrentPlayer].Money < info.Cost)
				return false;

			// With MaxCount 3 and three of that type already owned, 3 >= 3 refuses the purchase.
			if (this.CountUnitsOfType(type) >= info.MaxCount)
				return false;

			return true;
		}

		public Unit GetUnitById(Guid id)
		{
			return _game.Units.FirstOrDefault(u => u.Id == id);
		}

		public bool IsBuyTarget(MapPosition mapPoint)
		{
			// A purchase tile must be barracks, empty, and already captured by the current player.
			return _game.Map[mapPoint.X, mapPoint.Y] == TerrainType.Barracks &&
						 !this.IsOccupied(mapPoint) &&
					   this.IsControlledBy(mapPoint, this.CurrentPlayer);
		}

		public List<MapPosition> GetOwnedBarracks(int owner)
		{
			var map = _game.Map;
			return _game.CapturedPositions[owner].Where(p => map[p.X, p.Y] == TerrainType.Barracks).ToList();
		}

		private bool IsControlledBy(MapPosition mapPoint, int player)
		{
			foreach (MapPosition pos in _game.CapturedPositions[player]) {
				if (pos == mapPoint) {
					return true;
				}
			}

			return false;
		}

		public bool IsCityOrBarracks(MapPosition mapPoint)
		{
			return _game.Map[mapPoint.X, mapPoint.Y] == TerrainType.Barracks ||
					  _game.Map[mapPoint.X, mapPoint.Y] == TerrainType.City;
		}

		public bool IsOccupied(MapPosition mapPoint)
		{
			return this.GetUnitByPosition(mapPoint) != null;
		}

		public Unit GetUnitByPosition(MapPosition mapPoint)
		{
			if (_unitByPosition == null) {
				_unitByPosition = new Dictionary<MapPosition, Unit>();
			}

			// On a miss, null is stored first so empty tiles are cached too; if several units
			// share a tile, the first in Units is kept.
			if (!_unitByPosition.ContainsKey(mapPoint)) {
				_unitByPosition[mapPoint] = null;

				foreach (Unit unit in _game.Units) {
					if (unit.Position == mapPoint) {
						_unitByPosition[mapPoint] = unit;
						break;
					}
				}
			}

			return _unitByPosition[mapPoint];
		}

		public MapPositionSet GetFriendlyPositions()
		{
			var result = this.Game.Map.GetPositionSet();

			foreach (Unit unit in _game.Units) {
				if (unit.Owner == this.CurrentPlayer) {
					result.Add(unit.Position);
				}
			}

			return result;
		}

		public MapPositionSet GetHoverTargets()
		{
			var result = this.Game.Map.GetPositionSet();

			foreach (Unit unit in _game.Units) {
				if (unit.Owner == this.CurrentPlayer && !this.HasMovedUnit(unit.Id)) {
					if (!unit.Flags.HasFlag (UnitFlags.Magnetized)) {
						result.Add(unit.Position);
					}
				}
			}

			return result;
		}

		public MapPositionSet GetEnemyPositions(bool includeWalls)
		{
			var result = this.Game.Map.GetPositionSet();

			foreach (Unit unit in GetEnemyUnits (includeWalls)) {
				result.Add (unit.Position);
			}

			return result;
		}

		public IEnumerable<Unit> GetEnemyUnits (bool includeWalls)
		{
			foreach (Unit unit in _game.Units) {
				// Units with owner -1 are returned only when includeWalls is true.
				if (unit.Owner != this.CurrentPlayer && (includeWalls || unit.Owner != -1)) {
					yield return unit;
				}
			}
		}

		public Dictionary<MapPosition, Dictionary<MapPosition, int>> GetDistanceMaps(UnitType unitType)
		{
			if (_distanceMaps == null) {
				_distanceMaps = new Dictionary<UnitType, Dictionary<MapPosition, Dictionary<MapPosition, int>>>();
			}

			if (!_distanceMaps.ContainsKey(unitType)) {
				Dictionary<MapPosition, Dictionary<MapPosition, int>> d = new Dictionary<MapPosition, Dictionary<MapPosition, int>>();

				// One standard distance map per capturable position, reused until PlayAction
				// detects a change in the wall count.
				foreach (MapPosition pos in GetCapturablePositions()) {
					d[pos] = MovementLogic.ComputeStandardDistanceMap(this, unitType, pos);
				}

				_distanceMaps[unitType] = d;
			}

			return _distanceMaps[unitType];
		}

		public MapPositionSet GetDeepStrikePositions()
		{
			var result = this.Game.Map.GetPositionSet();
			var map = _game.Map;

			foreach (var pos in map.Positions()) {
				// Deep strike targets are tiles a Scout could enter that are empty and are neither
				// city nor barracks.
				if (!this.IsCityOrBarracks(pos) && CanOccupy(UnitType.Scout, pos)) {
					result.Add(pos);
				}
			}

			return result;
		}

		public bool CanOccupy(UnitType unitType, MapPosition pos)
		{
			return !this.IsOccupied(pos) &&
				   UnitInfo.GetMovementCost(unitType, _game.Map[pos], UnitFlags.None) < 99;
		}

		public List<MapPosition> GetCapturablesByOwner(int owner, TerrainType type)
		{
			var map = this.Game.Map;
			return this.Game.CapturedPositions[owner].Where(p => map[p] == type).ToList();
		}

		public IEnumerable<MapPosition> GetCapturablePositions()
		{
			return Game.Map.GetCapturablePositions();
		}

		public IEnumerable<MapPosition> GetFreeCapturables(TerrainType type)
		{
			var map = this.Game.Map;
			// Keeps capturables of the given terrain that neither player has captured.
			return map.GetCapturablePositions().Where(p => _game.Map[p] == type).Where(IsCapturableFree);
		}

		public bool IsCapturableFree(MapPosition p)
		{
			return !this.Game.CapturedPositions[0].Contains(p) &&
			       !this.Game.CapturedPositions[1].Contains(p);
		}

		public bool IsCapturable(MapPosition p)
		{
			// Enemy-held cities and barracks still count as capturable; only those already held by
			// the current player are excluded.
			return IsCityOrBarracks(p) && !this.Game.CapturedPositions[this.CurrentPlayer].Contains(p);
		}

	}
}
