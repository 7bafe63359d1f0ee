/*
 * Stores this panel's height in a static field at Awake, for layout code elsewhere.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

  public class InfoPanel : MonoBehaviour {
    public static float height;
    void Awake() {
        var rt = GetComponent<RectTransform>();
        height = rt.offsetMax.y - rt.offsetMin.y;
    }
}
