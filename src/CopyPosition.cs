/*
 * Makes this object follow a source transform on the selected axes, applied at start and again in
 * every LateUpdate.
 */
using UnityEngine;

public class CopyPosition : MonoBehaviour
{
	public Transform source;

	public bool copyX = true;
	public bool copyY = true;
	public bool copyZ = true;

	public void Start()
	{
		Copy();
	}

	public void LateUpdate()
	{
		Copy();
	}

	public void Copy()
	{
		// Axes that are not selected keep this object's own current values.
		Vector3 pos = transform.position;
		Vector3 srcPos = source.transform.position;
		if (copyX)
		{
			pos.x = srcPos.x;
		}	
		if (copyY)
		{
			pos.y = srcPos.y;
		}	
		if (copyZ)
		{
			pos.z = srcPos.z;
		}	
		transform.position = pos;
	}
}
