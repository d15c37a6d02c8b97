/// <summary>
/// Declares three enums of two members each; with no explicit values, each first member is 0 and
/// each second is 1.
/// </summary>
public enum UIUserNotificationActionContext
{
	UIUserNotificationActionContextDefault,
	UIUserNotificationActionContextMinimal
}

public enum UIUserNotificationActivationMode
{
	UIUserNotificationActivationModeForeground,
	UIUserNotificationActivationModeBackground
}

public enum UIUserNotificationActionBehavior
{
	UIUserNotificationActionBehaviorDefault,
	UIUserNotificationActionBehaviorTextInput
}
