/// <summary>
/// Setting enums for the slime; two have only a None value.
/// </summary>
public enum SpecialEffect {
	None
}

public enum FlipProtectionLevel {
	None
}

public enum RenderQuality {
	Low,
	High
}
