/*
 * Exposes eight counters stored in SpinAceManager.PlayerSave as properties. Every setter writes
 * straight through to the save, then reads Unlocked on the achievement of each avatar item that
 * has one, discarding the value, so whatever that getter does runs after each change; TotalPoints
 * first asks LevelProgressionManager to check for a level-up. Setters do this work even when the
 * value is unchanged, and none of them calls a save.
 */
using SpinAce;
using UnityEngine;

public class StatisticsRepository : Singleton<StatisticsRepository> {
	public int TotalPoints {
		get => SpinAceManager.PlayerSave.totalPoints;
		set {
			SpinAceManager.PlayerSave.totalPoints = value;
			Singleton<LevelProgressionManager>.Instance.CheckLevelUp();
			CheckAchievementItems();
		}
	}

	public int ReachLevel {
		get => SpinAceManager.PlayerSave.level;
		set {
			SpinAceManager.PlayerSave.level = value;
			CheckAchievementItems();
		}
	}

	public int PointsPerGame {
		get => SpinAceManager.PlayerSave.pointsPerGame;
		set {
			SpinAceManager.PlayerSave.pointsPerGame = value;
			CheckAchievementItems();
		}
	}

	public int PlayGames {
		get => SpinAceManager.PlayerSave.playGames;
		set {
			SpinAceManager.PlayerSave.playGames = value;
			CheckAchievementItems();
		}
	}

	public int PlayDays {
		get => SpinAceManager.PlayerSave.playDays;
		set {
			SpinAceManager.PlayerSave.playDays = value;
			CheckAchievementItems();
		}
	}

	public int TotalDiamonds {
		get => SpinAceManager.PlayerSave.totalDiamonds;
		set {
			SpinAceManager.PlayerSave.totalDiamonds = value;
			CheckAchievementItems();
		}
	}

	public int DiamondsPerGame {
		get => SpinAceManager.PlayerSave.diamondsPerGame;
		set {
			SpinAceManager.PlayerSave.diamondsPerGame = value;
			CheckAchievementItems();
		}
	}

	public int DeathCount {
		get => SpinAceManager.PlayerSave.deathCount;
		set {
			SpinAceManager.PlayerSave.deathCount = value;
			CheckAchievementItems();
		}
	}

	private void CheckAchievementItems() {
		foreach (var item in SpinAceManager.AvatarManager.avatarItems) {
			if (item.achievement) {
				// The discard exists only to call the getter; items without an achievement are
				// skipped.
				_ = item.achievement.Unlocked;
			}
		}
	}
}
