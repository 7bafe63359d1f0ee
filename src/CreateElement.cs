/*
 * A serializable element record: its kind, name and questLevelUnlocking number.
 */
using System;

[Serializable]
public class CreateElement {
	public enum ElemType {
		proto,
		color,
		child,
		decocolor,
		canister
	}

	public ElemType type;
	public string name;
	public int questLevelUnlocking;
}
