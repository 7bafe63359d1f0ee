/*
 * Carries a prefab and an id for an element whose constructor sets its type to canister.
 */
using UnityEngine;
using System;

[Serializable]
public class CreateElementCanister : CreateElement
{
	[Header("Canister")]
	public GameObject prefab;
	public string id;

	public CreateElementCanister()
	{
		type = ElemType.canister;
	}

	public static string DEFAULT_CANISTER = "dc";
}
