/*
 * Carries one color for an element typed as proto on construction.
 */
using UnityEngine;
using System;

[Serializable]
public class CreateElementProto : CreateElement
{
	[Header("Proto")]
	public Color color;

	public CreateElementProto()
	{
		type = ElemType.proto;
	}
}
