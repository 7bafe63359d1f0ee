using System;
using UnityEngine;

/// <summary>
/// Offers the names that a static method of type gives, for the inspector to pick from.
/// </summary>
public class StringInListAttribute : PropertyAttribute {
	public string[] List { get; private set; }

	public StringInListAttribute(Type type, string method) {
		List = (string[])type.GetMethod(method).Invoke(null, null);
	}
}
