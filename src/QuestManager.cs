using UnityEngine;

public class QuestManager : MonoBehaviour {
	private const string QUEST_LEVEL_KEYNAME = "QuestLevel";

	public static QuestManager Instance { get; private set; }

	void Awake() {
		Instance = this;
	}

	/// <summary>
	/// The saved quest level as the player sees it: the first level is 1.
	/// </summary>
	public int GetCurrentDisplayLevel() {
		return PlayerPrefs.GetInt(QUEST_LEVEL_KEYNAME, 0) + 1;
	}
}
