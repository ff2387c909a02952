using System.Collections.Generic;
using SpinAce;
using UnityEngine;

/// <summary>
/// Holds the information about a single achievement. Inherits from the ScriptableObject class
/// to be able to reference the data from the inspector.
/// </summary>
[CreateAssetMenu(
	fileName = "Achievement",
	menuName = "Splashy Vortex/Achievement",
	order = 1)]
public class Achievement : ScriptableObject
{
	#region Serialized Fields

	/// <summary>
	/// The description of the achievement (Unlock X does Y).
	/// </summary>
	[SerializeField]
	private string description;

	/// <summary>
	///  The type of parameter that should be tracked.
	/// </summary>
	[SerializeField]
	private ParameterType parameterType;

	/// <summary>
	/// The goal of the achievement. Whenever the current count reaches the goal
	/// the achievement is considered unlocked.
	/// </summary>
	[SerializeField]
	private int goal;
    #endregion

    #region Public properties

    /// <summary>
    /// The goal of the achievement. Whenever the current count reaches the goal
    /// the achievement is considered unlocked.
    /// </summary>
    public int Goal
	{
		get
		{
			return goal;
		}
	}

	/// <summary>
	///  The type of parameter that should be tracked.
	/// </summary>
	public ParameterType ParamType
	{
		get
		{
			return parameterType;
		}
	}

	/// <summary>
	/// The description of the achievement.
	/// </summary>
	public string Description
	{
		get
		{
			return description;
		}
	}

	/// <summary>
	/// Returns true if the CurrentStatus is greater or equal to the goal.
	/// </summary>
	public bool Unlocked
	{
        // Reading this property has side effects. The first time the status reaches the goal, a
        // PlayerPrefs flag keyed by the asset name is set. That makes the UI call, avatar grant
        // and analytics event run once per name, and renaming the asset runs them again. Later
        // reads just return true.
        get
        {
            if (CurrentStatus >= goal)
            {
                if (PlayerPrefs.GetInt(name, 0) == 0)
                {
                    PlayerPrefs.SetInt(name, 1);
                    
                    SpinAceManager.UIManager.SkinUnlocked();

                    foreach (Item item in SpinAceManager.AvatarManager.avatarItems)
                    {
                        if (item.achievement == this)
                        {
                            // Keeps an avatar from being granted or counted as new twice.
                            if (!SpinAceManager.PlayerSave.avatars.Contains(item.itemID))
                            {
                                SpinAceManager.PlayerSave.avatars.Add(item.itemID);
                                SpinAceManager.PlayerSave.newCount++;
                                SpinAceManager.PlayerSave.newItems.Add(item.itemID);

                                Dictionary<string, string> eventValue = new Dictionary<string, string>();
                                eventValue.Add("af_customer_user_id", AppsFlyer.getAppsFlyerId());
                                eventValue.Add("af_achievement_unlocked", description);

                                AppsFlyer.trackRichEvent("af_achievement_unlocked", eventValue);

                                // Saved once per granted item, after the event is sent.
                                SpinAceManager.SavePlayerData();
                            }
                        }
                    }
                }
                return true;
            }

            return false;
        }
	}

	/// <summary>
	/// Returns the current status of the achievement.
	/// </summary>
	public int CurrentStatus
	{
		get
		{
			// Parameter types without a case report zero, so their achievements unlock only when
			// the goal is zero or less.
			switch (parameterType)
			{
				case ParameterType.PlayDays:
                    return Singleton<StatisticsRepository>.Instance.PlayDays;

				case ParameterType.PlayGames:
                    return Singleton<StatisticsRepository>.Instance.PlayGames;

				case ParameterType.PointsPerGame:
                    return Singleton<StatisticsRepository>.Instance.PointsPerGame;

				case ParameterType.TotalPoints:
                    return Singleton<StatisticsRepository>.Instance.TotalPoints;

				case ParameterType.DeathCount:
                    return Singleton<StatisticsRepository>.Instance.DeathCount;

				case ParameterType.ReachLevel:
                    return Singleton<StatisticsRepository>.Instance.ReachLevel;

				case ParameterType.DiamondsPerGame:
                    return Singleton<StatisticsRepository>.Instance.DiamondsPerGame;

				case ParameterType.TotalDiamonds:
                    return Singleton<StatisticsRepository>.Instance.TotalDiamonds;
				default:
					return 0;
			}
		}
	}
    #endregion

    public float GetGoalPercentage()
    {
        // Float division: 3 of 10 gives 0.3, and the result exceeds 1 once the goal is passed. A
        // goal of 0 gives infinity, or NaN when the status is also 0.
        return (float)CurrentStatus / goal;
    }

    #region Enums

    /// <summary>
    /// Shows the types of parameters that can be tracked.
    /// </summary>
    public enum ParameterType
	{
		/// <summary>
		/// Unity stores enum fields as integers, so reordering or inserting values changes what
		/// existing achievement assets track.
		/// </summary>
		PointsPerGame,
		TotalPoints,
		PlayGames,
		PlayDays,
		ReachLevel,
		DeathCount,
		DiamondsPerGame,
		TotalDiamonds
	}
	#endregion
}
