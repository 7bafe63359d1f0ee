/*
 * Holds UI state for one locked element: button, lock time, countdown, flags, type, name and
 * picture.
 */
using UnityEngine;

public class UnavailableElementData
{
    public GameObject buttonObj;
    public int lockMinutes;
    public int secondsLeft;
    public bool isAvailable;
    public bool isEnabled;
    public CreateElement.ElemType elementType;
    public string elemName;
    public Sprite elemPic;
}
