/*
 * Declares the player's lives subsystem: the current count, maxed and out-of-lives states, and
 * seconds until the next life. It also covers unlimited lives bought until an end time and calls
 * for losing, restoring, buying or being gifted lives.
 */
using System;
using leash.core.subsystems;

namespace leash.game.progress
{
	public interface IPlayerLives : ISubsystem
	{
		/// <summary>
		/// Gets the current number of lives.
		/// </summary>
		/// <value>The lives.</value>
		int lives { get; }
		int TimeInSecondsUntilNextLife { get; }
		bool outOfLives { get; }
		bool HasPurchasedUnlimitedLives { get; }
		bool maxed { get; }
		TimeSpan InfiniteLivesTimeRemaining { get; }
		DateTime DateTimeFullUTC { get; }
		float addLifeTime { get; }

		void BuyLives();
		void LostLife();
		void RestoreLive();
		string GetLivesTelemetryDescription();
		bool hasTimerStarted(out DateTime timerDate);
		void PurchaseInfiniteLives(DateTime endTime);
		void GiftedLife(int nQuantity, string source, bool showDoober);
		void SetMaxed();
	}
}
