/*
 * Carries an element color and a separate button color, typed as color on construction.
 */
using UnityEngine;
using System;

[Serializable]
public class CreateElementColor : CreateElement
{
	[Header("Proto Color")]

	public Color color;

	public Color buttonColor;

	public CreateElementColor()
	{
		type = ElemType.color;
	}
}
