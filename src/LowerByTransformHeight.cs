/*
 * Moves a UI element down to clear the info panel and the screen's safe area, depending on the
 * current economics mode. Start saves the original offsets, and Fix puts them back before each
 * adjustment, so repeated calls from OnEnable never stack shifts.
 */
using UnityEngine;
using UnityEngine.UI;

  public class LowerByTransformHeight : MonoBehaviour
  {
  public bool DontChangeIfInfo;
  public bool StickToTopIfNoInfo;
  public Economics.Mode infoVisibleMode;

  bool DEBUG = false;

  Vector2 origOffsetMin;
  Vector2 origOffsetMax;
  bool ready;

  void Start()
  {
    RectTransform rt = GetComponent<RectTransform>();
    origOffsetMin = rt.offsetMin;
    origOffsetMax = rt.offsetMax;
    ready = true;

    Fix();
  }

  public void OnEnable()
  {
    Fix();
  }

    public void Fix()
    {
    // On first activation OnEnable runs before Start, so the offsets aren't saved yet; returning
    // here keeps the default zero offsets from being applied.
    if (!ready)
    {
      return;
    }

    RectTransform rt = GetComponent<RectTransform>();

    rt.offsetMin = origOffsetMin;
    rt.offsetMax = origOffsetMax;

    // Only edges anchored at the top (y above 0.99) move; for example, a full-stretch element with
    // anchorMin.y 0 and anchorMax.y 1 has only its top edge lowered.
    bool anchorMaxOnTop = IsAnchorTop(rt.anchorMax);
    bool anchorMinOnTop = IsAnchorTop(rt.anchorMin);

    if (Economics.EconomicsMode >= infoVisibleMode)
    {
      if (DontChangeIfInfo)
      {
        return;
      }
      else
      {
        LowerByInfo(rt, anchorMaxOnTop, anchorMinOnTop);

        LowerBySafeArea(rt, anchorMaxOnTop, anchorMinOnTop);
      }
    }
    else
    {
      if (DEBUG)
      {
        Debug.Log("******** anchorMax: " + rt.anchorMax.y + ", anchorMin: " + rt.anchorMin.y);
      }

      // With no info panel, StickToTopIfNoInfo keeps the top edge pinned, while a top-anchored
      // bottom edge still shifts.
      LowerBySafeArea(rt, !StickToTopIfNoInfo && anchorMaxOnTop, anchorMinOnTop);
    }


  }

  bool IsAnchorTop(Vector2 anchor)
  {
    return anchor.y > 0.99f;
  }


  void LowerByInfo(RectTransform rt, bool lowerTop, bool lowerBottom)
  {
    float heightDelta = InfoPanel.height;

    if (DEBUG)
    {
      Debug.Log("******** heightDelta: " + heightDelta);
    }

    if (lowerBottom)
    {
      rt.offsetMin -= new Vector2(0f, heightDelta);
    }

    if (lowerTop)
    {
      rt.offsetMax -= new Vector2(0f, heightDelta);
    }
  }

  void LowerBySafeArea(RectTransform rt, bool lowerTop, bool lowerBottom)
  {

    if (DEBUG)
    {
      Debug.Log(rt.name + "  ******** lowerTop: " + lowerTop + ", lowerBottom: " + lowerBottom);
    }

    ResizeBySafeAreaTop.ResizeBySafeArea(rt, lowerTop, lowerBottom);
  }

  }
