/*
 * Carries three child flags for a deco element, whose constructor sets its type to child.
 */
using UnityEngine;
using System;

[Serializable]
public class CreateElementDeco : CreateElement
{
	[Header("Deco")]
	public bool childAutoColor;
	public bool childOverrideSound;
	public bool childSingleColor;

	public CreateElementDeco()
	{
		type = ElemType.child;
	}
}
