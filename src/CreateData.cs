/*
 * Keeps the element lists set on its object and, on Awake, indexes four of them by element name;
 * the static name getters read the last instance to wake and give empty arrays before any has.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The elements a slime can be created from, as set in the scene, looked up by name.
/// </summary>
public class CreateData : MonoBehaviour {
	public List<CreateElementProto> protos = new List<CreateElementProto>();
	public List<CreateElementColor> protoColors = new List<CreateElementColor>();
	public List<CreateElementDeco> decos = new List<CreateElementDeco>();
	public List<CreateElementDecoColor> decoColors = new List<CreateElementDecoColor>();
	public List<CreateElementCanister> canisters = new List<CreateElementCanister>();

	/// <summary>
	/// Built in Awake, so null before it and not updated by later changes to the lists.
	/// </summary>
	public Dictionary<string, CreateElementProto> allProtos;
	public Dictionary<string, CreateElementColor> allProtoColors;
	public Dictionary<string, CreateElementDeco> allDecos;
	public Dictionary<string, CreateElementDecoColor> allDecoColors;

	private static CreateData instance;
	public static CreateData Instance { get { return instance; } }

	void Awake() {
		// A later CreateData replaces this one as Instance.
		instance = this;
		// Throws on a repeated or null name, which stops the rest of Awake.
		allProtos = protos.ToDictionary(e => e.name);
		allProtoColors = protoColors.ToDictionary(e => e.name);
		allDecos = decos.ToDictionary(e => e.name);
		allDecoColors = decoColors.ToDictionary(e => e.name);
	}

	public static string[] GetProtoNames() {
		return Names(data => data.protos.Select(e => e.name));
	}

	public static string[] GetProtoColorNames() {
		return Names(data => data.protoColors.Select(e => e.name));
	}

	public static string[] GetDecoNames() {
		return Names(data => data.decos.Select(e => e.name));
	}

	public static string[] GetDecoColorNames() {
		return Names(data => data.decoColors.Select(e => e.name));
	}

	public static string[] GetCanisterIDs() {
		// Canisters are listed by id rather than name, and get no dictionary.
		return Names(data => data.canisters.Select(e => e.id));
	}

	private static string[] Names(System.Func<CreateData, IEnumerable<string>> names) {
		return Instance == null ? new string[0] : names(Instance).ToArray();
	}
}
