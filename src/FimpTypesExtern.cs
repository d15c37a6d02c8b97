/// <summary>
/// This script contains types that mirror their external library types.
/// </summary>
public static class AdvertisementLocationName
{
	/// <summary>The name of the 'Intro Video' ad location.</summary>
	public const string INTRO_VIDEO = "IntroVideo";
	
	/// <summary>The name of the 'Launch' ad location.</summary>
	public const string LAUNCH = "Launch";
	
	/// <summary>The name of the 'Main Menu' ad location.</summary>
	public const string MAIN_MENU = "MainMenu";
	
	/// <summary>The name of the 'Home Button' ad location.</summary>
	public const string HOME_BUTTON = "HomeButton";
	
	/// <summary>The name of the 'In Game' ad location.</summary>
	public const string IN_GAME = "InGame";
	
	/// <summary>The name of the 'Parent's Room' ad location.</summary>
	public const string PARENT = "Parent";
	
	/// <summary>The name of the 'Pay Off' ad location.</summary>
	public const string PAYOFF = "Payoff";
	
	/// <summary>The name of the 'Activity' ad location.</summary>
	public const string ACTIVITY = "Activity";
	
	/// <summary>The name of the 'More Apps' ad location.</summary>
	public const string MOREAPPS = "MoreApps";
	
	/// <summary>The name of the 'Rewards' ad location.</summary>
	public const string REWARD = "Reward";
}

/// <summary>
/// This script contains types that mirror their external library types.
/// </summary>
public static class AgeGateView
{
	/// <summary>The key to find the close action from the notification args.</summary>
	public const string CLOSE_ACTION_KEY = "CLOSE";

	/// <summary>The key to find the location from the notification args.</summary>
	public const string LOCATION_KEY = "LOCATION";

	/// <summary>The key to find the parameter from the notification args.</summary>
	public const string PARAMETER_KEY = "PARAMETER";

	/// <summary>The key to find the result from the notification args.</summary>
	public const string RESULT_KEY = "RESULT";

	/// <summary>The key to find the success action from the notification args.</summary>
	public const string SUCCESS_ACTION_KEY = "SUCCESS";

	/// <summary>The view cloesd notification.</summary>
	public const string VIEW_CLOSED_ACTION = "CLOSED_ACTION";

	/// <summary>Age gate result values.</summary>
	public enum eAgeGateResult
	{
		/// <summary>Success.</summary>
		SUCCESS		= 0,
		/// <summary>Failed.</summary>
		FAILED 		= 1,
		/// <summary>Cancelled.</summary>
		CANCELLED 	= 2
	};
}
