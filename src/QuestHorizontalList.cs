using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sizes a horizontal scroll area to its list, up to maxWidth. Expects the list as child 0 carrying
/// a HorizontalLayoutGroup.
/// </summary>
public class QuestHorizontalList : MonoBehaviour 
{
	protected RectTransform rtScroll;
	protected RectTransform rtList;
	protected HorizontalLayoutGroup hlgList;
	protected float origSpacing;
	private bool ready = false;

	public float maxWidth = 610f;
	/// <summary>
	/// A zero or negative value turns off the special spacing for two items.
	/// </summary>
	public float spaceForTwo = -1f;

	public void Awake()
	{
		// Identify our components.
		rtScroll = GetComponent<RectTransform>();
		rtList = transform.GetChild(0).GetComponent<RectTransform>();
		hlgList = rtList.GetComponent<HorizontalLayoutGroup>();
		origSpacing = hlgList.spacing;
		ready = true;
	}

	public void OnEnable()
	{
		// Each time we're opened, make sure the list is left aligned.
		Vector2 pos = rtList.anchoredPosition;
		pos.x = 0;
		rtList.anchoredPosition = pos;
	}

	/// <summary>
	/// Resets the spacing first, so a count that changes from two to another number goes back to
	/// the original spacing.
	/// </summary>
	public void FixList()
	{
		// This is meant to be callable on Canvas.willRenderCanvases.
		if (!ready)
			return;

		// Fix the spacing if there's only two.
		hlgList.spacing = origSpacing;
		if (spaceForTwo > 0)
		{
			int numActive = 0;
			foreach(Transform child in hlgList.transform)
			{
				if (child.gameObject.activeSelf)
					numActive++;
			}
			if (numActive == 2)
				hlgList.spacing = spaceForTwo;
		}

		// Force rebuild now so we have correct data for width fitting vv
		Canvas.ForceUpdateCanvases();

		// The scroll rect has a fixed width, so that portion of the list will "scroll" when given click-drag input.
		// Its allowed width is specified by maxWidth, but the value must not be greater than the list width.
		Vector2 size = rtScroll.sizeDelta;
		// With maxWidth 610 and a list 400 wide the scroll area becomes 400; with a list 900 wide
		// it stays 610.
		size.x = Mathf.Min(maxWidth, rtList.rect.width);
		rtScroll.sizeDelta = size;
	}
}
