/// <summary>
/// Ways a notification is presented; None is zero, the default value.
/// </summary>
public enum NotificationPresentationMode
{
	None,
	SinglePopup,
	AdditionalLaunchPopup,
	FirstLaunchPopup,
	TipBrowser
}
