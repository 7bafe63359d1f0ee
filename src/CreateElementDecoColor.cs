/*
 * Carries a list of colors and a default-color flag, typed as decocolor on construction.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class CreateElementDecoColor : CreateElement
{
	[Header("Deco Color")]

	public List<Color> colors;

	public bool defaultColor;

	public CreateElementDecoColor()
	{
		type = ElemType.decocolor;
	}
}
