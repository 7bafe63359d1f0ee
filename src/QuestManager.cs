using UnityEngine;

public class QuestManager : MonoBehaviour {
	private const string QUEST_LEVEL_KEYNAME = "QuestLevel";

	private static QuestManager instance;
	public static QuestManager Instance { get { return instance; } }

	void Awake() {
		instance = this;
	}

	/// <summary>
	/// The saved quest level as the player sees it: the first level is 1.
	/// </summary>
	public int GetCurrentDisplayLevel() {
		return PlayerPrefs.GetInt(QUEST_LEVEL_KEYNAME, 0) + 1;
	}
}
