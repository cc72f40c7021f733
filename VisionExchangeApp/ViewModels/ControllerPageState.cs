/*
 * Enumerates controller page states, including login, meeting, contacts, settings, loading and
 * error.
 */
namespace VisionExchangeApp.ViewModels
{
	public enum ControllerPageState
	{
		Annotation,
		Contacts,
		History,
		Input,
		Loading,
		Meeting,
		Notifications,
		Neutral,
		Participants,
		VCSetting,
		Snapshot,
		Whiteboard,
		Login,
		LyncSignIn,
		LyncContacts,
		LyncSetting,
		Error,
	}
}
