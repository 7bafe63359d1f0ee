/*
 * Serializable structs that copy Unity's Color, Vector3, Vector2 and Quaternion field by field,
 * with implicit conversions both ways so engine values can be stored and read back without casts.
 */
using System;
using UnityEngine;

[Serializable]
public struct SerializableColor {
	public float r, g, b, a;

	public SerializableColor(Color c) {
		r = c.r;
		g = c.g;
		b = c.b;
		a = c.a;
	}

	public Color ToColor() {
		return new Color(r, g, b, a);
	}

	public static implicit operator SerializableColor(Color c) { return new SerializableColor(c); }
	public static implicit operator Color(SerializableColor c) { return c.ToColor(); }
}

[Serializable]
public struct SerializableVector3 {
	public float x, y, z;

	public SerializableVector3(float x, float y, float z) {
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public static implicit operator SerializableVector3(Vector3 v) { return new SerializableVector3(v.x, v.y, v.z); }
	public static implicit operator Vector3(SerializableVector3 v) { return new Vector3(v.x, v.y, v.z); }
	/// <summary>
	/// A Vector2 is stored with z = 0.
	/// </summary>
	public static implicit operator SerializableVector3(Vector2 v) { return new SerializableVector3(v.x, v.y, 0); }
	/// <summary>
	/// Going to Vector2 drops z: (1, 2, 3) gives (1, 2).
	/// </summary>
	public static implicit operator Vector2(SerializableVector3 v) { return new Vector2(v.x, v.y); }
}

[Serializable]
public struct SerializableQuaternion {
	public float x, y, z, w;

	public SerializableQuaternion(Quaternion q) {
		x = q.x;
		y = q.y;
		z = q.z;
		w = q.w;
	}

	public Quaternion ToQuaternion() {
		// Components come back as stored, with no normalizing.
		return new Quaternion(x, y, z, w);
	}

	public static implicit operator SerializableQuaternion(Quaternion q) { return new SerializableQuaternion(q); }
	public static implicit operator Quaternion(SerializableQuaternion q) { return q.ToQuaternion(); }
}
