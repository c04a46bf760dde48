using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NetworkTypes;
using Tanks2Engine.Earnables;
using Tanks2Engine.Utilities;
using Tanks2WP8.Networking;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Earnables
{
	/// <summary>
	/// Responsible for handling earnables, mainly xp, coins, and durables
	/// </summary>
	public class EarnableManager
	{
		/// <summary>
		/// Update that we have recieved, that we want to sync
		/// </summary>
		EarnablesBalance _updateToProcess = null;

		/// <summary>
		/// The current async task
		/// </summary>
		Task _syncTask = null;

		/// <summary>
		/// The cached values for xp, coins, and purchases
		/// </summary>
		int _xp;
		int _coins;
		public List<DurablePurchase> Purchases { get; private set; }

		/// <summary>
		/// Singleton
		/// </summary>
		public static EarnableManager Instance { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		public EarnableManager()
		{
			Reset();
		}

		/// <summary>
		/// Reset our state (e.g. after logging out)
		/// </summary>
		public void Reset()
		{
			// Set initial cached values
			Xp = PlatformDependencies.Settings.CachedXp;
			Coins = PlatformDependencies.Settings.CachedCoins;
			Purchases = PlatformDependencies.Settings.CachedDurables;
		}

		/// <summary>
		/// The current xp
		/// </summary>
		public int Xp
		{
			get
			{
				ProcessUpdates();
				// Reading never returns more than the xp for level 20, though _xp itself may hold
				// more.
				return Math.Min(_xp, LevelInfo.GetXpForLevel(20));
			}
			private set
			{
				_xp = value;
			}
		}

		/// <summary>
		/// The current coins
		/// </summary>
		public int Coins
		{
			get
			{
				ProcessUpdates();
				return _coins;
			}
			private set
			{
				_coins = value;
			}
		}

		/// <summary>
		/// Whether or not the player has the given durable
		/// </summary>
		/// <returns>True if the player has the given durable</returns>
		public bool HasDurable(DurablePurchase purchase)
		{
			return Purchases.Contains(purchase);
		}

		/// <summary>
		/// Record a new transaction
		/// </summary>
		/// <param name="transactionId"></param>
		/// <param name="description"></param>
		/// <param name="xpEarned"></param>
		/// <param name="coinsEarned"></param>
		/// <param name="purchases"></param>
		public void RecordTransaction(Guid transactionId, string description, int xpEarned, int coinsEarned, params DurablePurchase[] purchases)
		{
			// Check for level-up
			int level = LevelInfo.GetLevelBasedOnXp(Xp);
			// The getter applies any pending server balance first, so the earned amount is added
			// on top of it. It also reads the level-20 cap, so xp earned past the cap is dropped
			// locally, while the full xpEarned still goes to the server.
			Xp += xpEarned;
			Coins += coinsEarned;
			int newLevel = LevelInfo.GetLevelBasedOnXp(Xp);
			if(newLevel > level) {
				Logger.Instance.LogEvent("LevelUp" + newLevel, new KeyValuePair<string, string>("SignedIn", (PlatformDependencies.Settings.UserId != null).ToString())); 
			}

			// Update user's cached xp, coins, and durables
			PlatformDependencies.Settings.CachedXp = Xp;
			PlatformDependencies.Settings.CachedCoins = Coins;
			// With params this is null only if a caller passes null explicitly, so no purchases
			// gives an empty array.
			if(purchases != null) {
				Purchases.AddRange(purchases);
				PlatformDependencies.Settings.CachedDurables = Purchases;
			}
			PlatformDependencies.Settings.SaveChanges();
			
			// Informs the server about the transaction, so the server's xp, coins, and durables are now in sync with the user's
			// The transaction is stored before the sync below reads the store, or that sync may miss it.
			Task.Run(() => { return PlatformDependencies.EarnableStore.SaveTransaction(new EarnableTransaction() { 
				Id = transactionId,
				Description = description,
				Xp = xpEarned,
				Coins = coinsEarned,
				Purchases = purchases == null ? new List<int>() : purchases.Select(d => (int)d).ToList()
			});}).Wait();

			// Refresh our values
			Refresh();
		}

		/// <summary>
		/// Tells us to refresh our state with the server
		/// </summary>
		public void Refresh()
		{
			// A finished task must be cleared here, or the check below would block every later
			// sync.
			CheckTaskStatus();

			// Check and see if we are already syncing
			if (_syncTask != null) return;

			// Check that the user is logged in and has internet connection
			if (PlatformDependencies.Settings.UserId == null) return;
			// Offline or signed out, transactions wait in the store until a later Refresh.
			if (!PlatformDependencies.Networking.IsOnline) return;

			// We are connected, so sync to our store
			_syncTask = Task.Run(() => { return Sync();});
		}

		/// <summary>
		/// Syncs our state with the server
		/// </summary>
		/// <returns></returns>
		async Task Sync()
		{
			try
			{
				// Get the current set of transactions we have, and sync them with the server
				var transactions = await PlatformDependencies.EarnableStore.GetTransactions();

				// Keep on syncing until we get an empty set
				while (transactions.Count > 0)
				{
					// Sync with server
					_updateToProcess = await new EarnablesEndpoint().SyncTransactions(transactions);

					// Remove transactions that have been processed
					foreach (var transaction in transactions)
					{
						// Each sent transaction is released against the TransactionId of this
						// server response.
						await PlatformDependencies.EarnableStore.ReleaseTransaction(transaction.Id, _updateToProcess.TransactionId);
					}

					// Check if we didn't reach our limit on the number of transactions
					// If we did, we should go ahead and sync as much as possible
					if (transactions.Count < EarnablesEndpoint.TransactionsLimit)
					{
						// Get transactions, but don't go over the limit we specify
						transactions = await PlatformDependencies.EarnableStore.GetTransactions();
						if (transactions.Count > EarnablesEndpoint.TransactionsLimit)
						{
							// Removes from the front, keeping the last TransactionsLimit entries.
							// For example, with a limit of 50 and 70 stored, the first 20 are
							// dropped from this batch.
							transactions.RemoveRange(0, transactions.Count() - EarnablesEndpoint.TransactionsLimit);
						}
					}
					else
					{
						// For now just get the rest of the transactions in the user's store
						transactions = await PlatformDependencies.EarnableStore.GetTransactions();
					}
				}

				// Check and see if the cached xp and coins have synced with the server
				if (_updateToProcess != null)
				{
					// Only the last batch's response is applied, since each loop pass overwrites
					// _updateToProcess.
					ProcessUpdates();
				}
			}

			// Log exception
			catch (Exception ex)
			{
				// Failures are only logged. Unreleased transactions stay in the store for a later
				// sync.
				Logger.Instance.LogError(ex);
			}
		}

		/// <summary>
		/// This processes updates we get from the server
		/// </summary>
		private void ProcessUpdates()
		{
			// We don't know if it processed all of the transactions, so for now we don't cache the result
			if (_updateToProcess != null)
			{
				// Update xp, coins, and durables
				this.Xp = _updateToProcess.Xp;
				this.Coins = _updateToProcess.Coins;
				// The server's purchase list replaces the local one wholesale.
				this.Purchases = _updateToProcess.Purchases.Select(p => (DurablePurchase)p).ToList();

				// Update our cached values
				PlatformDependencies.Settings.CachedXp = _xp;
				// Uses the fields rather than the Xp and Coins getters: the getters call
				// ProcessUpdates, and _updateToProcess is still set here, so going through them
				// would re-enter this method without end.
				PlatformDependencies.Settings.CachedCoins = _coins;
				PlatformDependencies.Settings.CachedDurables = Purchases;
				PlatformDependencies.Settings.SaveChanges();

				// Clear update
				_updateToProcess = null;
			}
		}

		/// <summary>
		/// Checks the task status, and if the job has completed it sets it up to be ready 
		/// for the next sync
		/// </summary>
		private void CheckTaskStatus()
		{
			// Check if we have completed our task
			if (_syncTask != null && _syncTask.IsCompleted)
			{
				// Tell us to sync once again, if we need it
				_syncTask = null;
			}
		}
	}
}
