/*
 * Holds the quest levels as a scene singleton, checks them against CreateData's catalogs and marks
 * the proto or deco each level rewards. Awake publishes the instance. Start then runs
 * VerifyLevels, which sums the error counts from each ChallengeData.Verify, and then
 * UpdateCreateRewards, which writes level indices into CreateData entries. LoadLocal reads a JSON
 * text asset from Resources into a QuestDataContainer and replaces the whole level list.
 * VerifyUUIDs gives every level a distinct id.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestData : MonoBehaviour
{
	/// <summary>
	/// LoadData compares this with the version string stored in the JSON file.
	/// </summary>
	public const string FORMAT_VERSION = "1.0.0";
	/// <summary>
	/// Resources.Load takes a path relative to a Resources folder with no extension, so this names
	/// the same asset that WRITE_FILE_NAME gives as Assets/Resources/Data/qd.txt.
	/// </summary>
	public const string READ_FILE_NAME = "Data/qd";
	public const string WRITE_FILE_NAME = "Assets/Resources/Data/qd.txt";
	
	/// <summary>
	/// Stays null until Awake runs, and the last QuestData to wake replaces any earlier one.
	/// </summary>
	protected static QuestData instance = null;
	public static QuestData Instance { get { return instance; } }
	
	/// <summary>
	/// Each level's position in this list is the number UpdateCreateRewards stores as
	/// questLevelUnlocking, so reordering the list changes which level unlocks each reward.
	/// </summary>
	public List<ChallengeData> levels = new List<ChallengeData>();

	public void Awake()
	{
		// Unity runs Awake on scene objects before any of their Start calls, so other scripts can
		// read Instance from their own Start.
		instance = this;
	}

	public void Start()
	{
		// Verification only logs errors; UpdateCreateRewards runs afterwards even if errors were
		// found.
		VerifyLevels();
		UpdateCreateRewards();
	}

	/// <summary>
	/// Stores each level's list index on the reward it names, so if level 3 has a Proto reward with
	/// answer X, then allProtos[X].questLevelUnlocking becomes 3. If two levels reward the same
	/// entry, the later index overwrites the earlier one.
	/// </summary>
	public void UpdateCreateRewards()
	{
		// Sync quest rewards into CreateData.
		for (int i=0;i<levels.Count;i++)
		{
			ChallengeData cd = levels[i];
			// A RewardType of None matches no case, and that level is skipped.
			switch (cd.rewardType)
			{
				case ChallengeData.RewardType.Proto:
					// An answer that is not a known name has nothing to unlock; the remaining levels
					// are still synced.
					if (CreateData.Instance.allProtos.ContainsKey(cd.protoAnswer))
						CreateData.Instance.allProtos[cd.protoAnswer].questLevelUnlocking = i;
					break;
				
				case ChallengeData.RewardType.Deco:
					if (CreateData.Instance.allDecos.ContainsKey(cd.decoAnswer))
						CreateData.Instance.allDecos[cd.decoAnswer].questLevelUnlocking = i;
					break;
			}
		}
	}

	public void VerifyLevels()
	{
		int numErrors = 0;
		foreach(ChallengeData data in levels)
		{
			numErrors += data.Verify();
		}
		Debug.Log(string.Format("Levels verification ended with {0} errors.", numErrors));
	}

	/// <summary>
	/// Walks the levels in order and replaces an empty id or a repeat of an earlier one with a new
	/// GUID-based id. For example, ids "a", "" and "a" keep the first "a" and give new ids to the
	/// second and third levels.
	/// </summary>
	public void VerifyUUIDs()
	{
		// Verify all levels have a UUID
		List<string> ids = new List<string>();
		foreach(ChallengeData data in levels)
		{
			if (string.IsNullOrEmpty(data.uuid) || ids.Contains(data.uuid))
			{
				// Generate UUID
				data.uuid = GameUtils.Base64UriSafeEncode(System.Guid.NewGuid().ToByteArray());
			}
			// The new or kept id is recorded, so later levels are checked against it as well.
			ids.Add(data.uuid);
		}
	}
	
	public void LoadLocal() {
		TextAsset qd = Resources.Load(READ_FILE_NAME) as TextAsset;
		Debug.Log ("Loading quest data from "+WRITE_FILE_NAME+"...");
		LoadData(qd.text);
	}
	
	protected void LoadData(string jsontxt)
	{
		// Read data and finalize.
		try {
			QuestDataContainer qdc = JsonUtility.FromJson<QuestDataContainer>(jsontxt);
			// System.Version throws on a null or malformed version string; the catch below logs
			// that and leaves levels unchanged.
			System.Version fileVersion = new System.Version(qdc.version);
			System.Version codeVersion = new System.Version(QuestData.FORMAT_VERSION);
			if (fileVersion != codeVersion)
			{
			}
			// The list is replaced as a whole; nothing from the earlier levels is kept.
			levels = qdc.challenges;
			GameUtils.SetCurrentSceneDirty();
		}
		catch (System.Exception ex) {
			Debug.LogError ("Cannot Read Quest Levels Data. Error: " + ex.Message);
		}
	}
	
}

/// <summary>
/// Describes the shape of the JSON document: a version string and an array of challenges.
/// </summary>
class QuestDataContainer
{
	public string version;
	public List<ChallengeData> challenges;
	
	public QuestDataContainer(string version, List<ChallengeData> challenges)
	{
		this.version = version;
		this.challenges = challenges;
	}
}

/// <summary>
/// Serializable so that JsonUtility and the Inspector can read and write its public fields.
/// </summary>
[System.Serializable]
public class ChallengeData
{
	public enum RewardType
	{
		None,
		Proto,
		Deco
	}
	/// <summary>
	/// Chooses which answer UpdateCreateRewards uses: protoAnswer for Proto and decoAnswer for
	/// Deco.
	/// </summary>
	public RewardType rewardType;
	public bool isTutorial;
	public string levelName = string.Empty;
	public string uuid = string.Empty;

	[Header("Proto")]
	[StringInList(typeof(CreateData), "GetProtoNames")]
	public List<string> protoOptions = new List<string>();
	[StringInList(typeof(CreateData), "GetProtoNames")]
	public string protoAnswer = string.Empty;

	[Header("Proto Color")]
	[StringInList(typeof(CreateData), "GetProtoColorNames")]
	public List<string> protoColorOptions = new List<string>();
	[StringInList(typeof(CreateData), "GetProtoColorNames")]
	public string protoColorAnswer = string.Empty;
	
	[Header("Deco")]
	[StringInList(typeof(CreateData), "GetDecoNames")]
	public List<string> decoOptions = new List<string>();
	[StringInList(typeof(CreateData), "GetDecoNames")]
	public string decoAnswer = string.Empty;

	[Header("Deco Color")]
	[StringInList(typeof(CreateData), "GetDecoColorNames")]
	public List<string> decoColorOptions = new List<string>();
	[StringInList(typeof(CreateData), "GetDecoColorNames")]
	public string decoColorAnswer = string.Empty;

	[Header("Deco 2")]
	[StringInList(typeof(CreateData), "GetDecoNames")]
	public List<string> decoOptions2 = new List<string>();
	[StringInList(typeof(CreateData), "GetDecoNames")]
	public string decoAnswer2 = string.Empty;

	[Header("Deco Color 2")]
	[StringInList(typeof(CreateData), "GetDecoColorNames")]
	public List<string> decoColorOptions2 = new List<string>();
	[StringInList(typeof(CreateData), "GetDecoColorNames")]
	public string decoColorAnswer2 = string.Empty;

	[Header("Canister")]
	[StringInList(typeof(CreateData), "GetCanisterIDs")]
	public string canisterID = string.Empty;
	
	/// <summary>
	/// An empty option list means that part of the level is not used, so Verify skips its answer
	/// check.
	/// </summary>
	public bool HasProtoOptions { get { return protoOptions.Count > 0; } }
	public bool HasProtoColorOptions { get { return protoColorOptions.Count > 0; } }
	public bool HasDecoOptions { get { return decoOptions.Count > 0; } }
	public bool HasDecoColorOptions { get { return decoColorOptions.Count > 0; } }
	public bool HasDecoOptions2 { get { return decoOptions2.Count > 0; } }
	public bool HasDecoColorOptions2 { get { return decoColorOptions2.Count > 0; } }

	/// <summary>
	/// Returns how many problems were counted, logging each one with the level name. VerifyLevels
	/// adds these counts together.
	/// </summary>
	public int Verify()
	{
		int numErrors = 0;

		// Check proto options
		foreach(string proto in protoOptions)
		{
			// This loop has no HasProtoOptions guard, but an empty list simply runs zero times.
			if (!CreateData.Instance.allProtos.ContainsKey(proto))
			{
				Debug.LogError(string.Format("Error in Level <{0}> : {1} is invalid proto", levelName, proto));
				numErrors++;
			}
		}

		// Check proto answer
		if (HasProtoOptions && !protoOptions.Contains(protoAnswer))
		{
			// Reached only when options exist, so with no proto options any protoAnswer, including
			// an empty one, passes.
			Debug.LogError(string.Format("Error in Level <{0}> : answer proto {1} is not in options", levelName, protoAnswer));
			numErrors++;
		}

		// Check proto color options
		if (HasProtoColorOptions)
		{
			foreach(string protoColor in protoColorOptions)
			{
				if (!CreateData.Instance.allProtoColors.ContainsKey(protoColor))
				{
					Debug.LogError(string.Format("Error in Level <{0}> : {1} is invalid proto color", levelName, protoColor));
					numErrors++;
				}
			}

			// Check proto color answer
			if (!protoColorOptions.Contains(protoColorAnswer))
			{
				Debug.LogError(string.Format("Error in Level <{0}> : answer proto color {1} is not in options", levelName, protoColorAnswer));
				numErrors++;
			}
		}

		// Check deco options
		if (HasDecoOptions)
		{
			foreach(string deco in decoOptions)
			{
				if (!CreateData.Instance.allDecos.ContainsKey(deco))
				{
					Debug.LogError(string.Format("Error in Level <{0}> : {1} is invalid deco", levelName, deco));
					numErrors++;
				}
			}

			// Check deco answer
			if (!decoOptions.Contains(decoAnswer))
			{
				Debug.LogError(string.Format("Error in Level <{0}> : answer deco {1} is not in options", levelName, decoAnswer));
				numErrors++;
			}
			else 
			{
				// An answer missing from allDecos is already counted above as an invalid deco.
				if (CreateData.Instance.allDecos.ContainsKey(decoAnswer) && CreateData.Instance.allDecos[decoAnswer].childSingleColor && HasDecoColorOptions)
				{
					// Offering colors for a deco marked childSingleColor is reported; this check
					// runs only when the answer is one of the options.
					Debug.LogError(string.Format("Error in Level <{0}> : Deco {1} cannot have deco colors (marked as single color).", levelName, decoAnswer));
				}
			}
		}
		
		// Check deco color options
		if (HasDecoColorOptions)
		{
			foreach(string decoColor in decoColorOptions)
			{
				if (!CreateData.Instance.allDecoColors.ContainsKey(decoColor))
				{
					Debug.LogError(string.Format("Error in Level <{0}> : {1} is invalid deco color", levelName, decoColor));
					numErrors++;
				}
			}

			// Check deco color answer
			if (!decoColorOptions.Contains(decoColorAnswer))
			{
				Debug.LogError(string.Format("Error in Level <{0}> : answer deco color {1} is not in options", levelName, decoColorAnswer));
				numErrors++;
			}
		}

		// Check deco options 2
		if (HasDecoOptions2)
		{
			foreach(string deco in decoOptions2)
			{
				if (!CreateData.Instance.allDecos.ContainsKey(deco))
				{
					Debug.LogError(string.Format("Error in Level <{0}> : {1} is invalid deco (Deco2)", levelName, deco));
					numErrors++;
				}
			}

			// Check deco answer 2
			if (!decoOptions2.Contains(decoAnswer2))
			{
				Debug.LogError(string.Format("Error in Level <{0}> : answer deco (Deco2) {1} is not in options", levelName, decoAnswer2));
				numErrors++;
			}
			else 
			{
				if (CreateData.Instance.allDecos.ContainsKey(decoAnswer2) && CreateData.Instance.allDecos[decoAnswer2].childSingleColor && HasDecoColorOptions2)
				{
					Debug.LogError(string.Format("Error in Level <{0}> : Deco2 {1} cannot have deco colors (marked as single color).", levelName, decoAnswer2));
				}
			}

			// Deco 2 can't be deco 1
			if (decoOptions.Contains(decoAnswer2))
			{
				// Deco2's answer must not be any Deco1 option. For example, with decoOptions {A,
				// B}, a decoAnswer2 of B is reported even if it is a valid Deco2 option.
				Debug.LogError(string.Format("Error in Level <{0}> : answer for Deco2 {1} cannot be in the options of Deco1", levelName, decoAnswer2));
				numErrors++;
			}
		}	
		
		// Check deco color options 2
		if (HasDecoColorOptions2)
		{
			foreach(string decoColor in decoColorOptions2)
			{
				if (!CreateData.Instance.allDecoColors.ContainsKey(decoColor))
				{
					Debug.LogError(string.Format("Error in Level <{0}> : {1} is invalid deco color (Deco2)", levelName, decoColor));
					numErrors++;
				}
			}

			// Check deco color answer 2
			if (!decoColorOptions2.Contains(decoColorAnswer2))
			{
				Debug.LogError(string.Format("Error in Level <{0}> : answer deco color (Deco2) {1} is not in options", levelName, decoColorAnswer2));
				numErrors++;
			}
		}
		
		return numErrors;
	}
}
