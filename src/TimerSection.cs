/// <summary>
/// Names four sections of the app, Menu through Quest.
/// </summary>
public enum TimerSection {
	Menu,
	Create,
	Play,
	Quest
}
