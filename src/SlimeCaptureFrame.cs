/*
 * Holds one captured frame: a texture and finger positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlimeCaptureFrame
{
    public Texture2D tx;
    public List<Vector3> fingers;
}
