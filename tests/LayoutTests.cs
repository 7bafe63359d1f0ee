/*
 * Tests layout components on throwaway RectTransforms and objects: panel edges lowered for the
 * info panel and safe area, a horizontal quest list sizing its scroll area, a position copier
 * limited to chosen axes, and a vertical scroll view that reuses a fixed set of rows. Each test
 * builds its objects with Rect and destroys them at the end, except the position test.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Velvero;
using Xunit;

[Collection("Scene")]
public class LayoutTests {
	public LayoutTests(SceneFixture scene) { }

	static RectTransform Rect(string name, Transform parent, float width, float height) {
		// A GameObject built with a RectTransform component gets it in place of a plain Transform,
		// so the cast holds.
		var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
		if (parent != null) rt.SetParent(parent, false);
		rt.sizeDelta = new Vector2(width, height);
		return rt;
	}

	[Fact]
	public void TopEdgesLowerByInfoPanelAndSafeArea() {
		Assert.Equal(120f, InfoPanel.height);
		// Cuts 60 off the top of the safe area; with the 120 info panel the bar's edges start at 0
		// and -100.
		Screen.safeArea = new Rect(0, 0, Screen.width, Screen.height - 60);
		RectTransform rt = Rect("Bar", SceneFixture.Get("Canvas").transform, 0, 100);
		rt.anchorMin = new Vector2(0, 1);
		rt.anchorMax = new Vector2(1, 1);
		rt.anchoredPosition = new Vector2(0, -50);
		var lower = rt.gameObject.AddComponent<LowerByTransformHeight>();
		lower.infoVisibleMode = Economics.Mode.Coins;

		(float, float) EdgesAfterReenable() {
			rt.gameObject.SetActive(false);
			rt.gameObject.SetActive(true);
			Example.RunFrames(1);
			return (rt.offsetMax.y, rt.offsetMin.y);
		}
		RemoteSettings.SetValue("ECONOMICS_MODE", 1);
		// The info panel and safe area lower both edges by 120 + 60 = 180; a second re-enable
		// gives the same values, so the offset is not added twice.
		Assert.Equal((-180f, -280f), EdgesAfterReenable());
		Assert.Equal((-180f, -280f), EdgesAfterReenable());
		lower.DontChangeIfInfo = true;
		Assert.Equal((0f, -100f), EdgesAfterReenable());
		RemoteSettings.SetValue("ECONOMICS_MODE", null);
		// With the economics mode cleared, only the 60 safe-area cut remains.
		Assert.Equal((-60f, -160f), EdgesAfterReenable());
		lower.StickToTopIfNoInfo = true;
		// Sticking to the top lifts only the top edge, so the bar stretches to 160 high.
		Assert.Equal((0f, -160f), EdgesAfterReenable());
		Screen.safeArea = new Rect(0, 0, Screen.width, Screen.height);
		Object.Destroy(rt.gameObject);
	}

	[Fact]
	public void QuestListSizesItsScrollArea() {
		RectTransform scroll = Rect("QuestScroll", null, 0, 50);
		RectTransform list = Rect("List", scroll, 0, 50);
		list.gameObject.AddComponent<HorizontalLayoutGroup>().spacing = 10;
		GameObject[] items = Enumerable.Range(0, 7).Select(i => Rect("Item" + i, list, 100, 50).gameObject).ToArray();
		var quests = scroll.gameObject.AddComponent<QuestHorizontalList>();
		quests.spaceForTwo = 50;

		quests.FixList();
		Assert.Equal(610f, scroll.sizeDelta.x);
		foreach (GameObject item in items.Skip(3)) item.SetActive(false);
		quests.FixList();
		// Three items give 3 × 100 + 2 × 10 = 320.
		Assert.Equal(320f, scroll.sizeDelta.x);
		items[2].SetActive(false);
		quests.FixList();
		// Two items give 250, two widths plus spaceForTwo.
		Assert.Equal(250f, scroll.sizeDelta.x);

		list.anchoredPosition = new Vector2(200, 0);
		scroll.gameObject.SetActive(false);
		scroll.gameObject.SetActive(true);
		// Re-enabling the scroll area moves the list back to x = 0.
		Assert.Equal(0f, list.anchoredPosition.x);
		Object.Destroy(scroll.gameObject);
	}

	[Fact]
	public void CopyPositionFollowsTheChosenAxes() {
		var source = new GameObject("Source").transform;
		source.position = new Vector3(1, 2, 3);
		var copy = new GameObject("Copy");
		copy.SetActive(false);
		var follow = copy.AddComponent<CopyPosition>();
		follow.source = source;
		follow.copyY = false;
		copy.SetActive(true);
		Example.RunFrames(1);
		// With copyY false the copy keeps its own y of 0 and takes x and z from the source.
		Assert.Equal(new Vector3(1, 0, 3), copy.transform.position);
		source.position = new Vector3(4, 5, 6);
		Example.RunFrames(1);
		Assert.Equal(new Vector3(4, 0, 6), copy.transform.position);
	}

	[Fact]
	public void ScrollViewRecyclesItsRows() {
		RectTransform viewport = Rect("Viewport", null, 300, 250);
		RectTransform content = Rect("Content", viewport, 300, 0);
		RectTransform row = Rect("Row", content, 300, 50);
		var item = row.gameObject.AddComponent<DynamicScrollViewItemExample>();
		item.background = row.gameObject.AddComponent<Image>();
		item.title = Rect("Title", row, 300, 50).gameObject.AddComponent<Text>();
		var view = viewport.gameObject.AddComponent<DynamicVScrollView>();
		view.viewportRect = viewport;
		view.contentRect = content;
		view.itemPrototype = row;
		view.totalItemCount = 100;
		Example.RunFrames(1);

		RectTransform[] rows = content.Cast<RectTransform>().Where(r => r.gameObject.activeSelf).ToArray();
		// A 250-high viewport with 50-high rows shows 5 rows, and one extra row makes 6; the
		// content is 100 × 50 = 5000 high.
		Assert.Equal(6, rows.Length);
		Assert.Equal(5000f, content.rect.height);
		(string, Color) TopRow() {
			// The top row is the one whose position lines up with the content's scroll offset.
			RectTransform top = rows.Single(r => r.anchoredPosition.y == -content.anchoredPosition.y);
			return (top.GetComponentInChildren<Text>().text, top.GetComponent<Image>().color);
		}
		Assert.Equal(("Name001", Color.cyan), TopRow());
		content.anchoredPosition = new Vector2(0, 7 * 50);
		Example.RunFrames(1);
		// Scrolling by seven rows puts the eighth item on top; rows alternate cyan and green, and
		// the same 6 rows are reused.
		Assert.Equal(("Name008", Color.green), TopRow());
		Assert.Equal(6, content.Cast<RectTransform>().Count(r => r.gameObject.activeSelf));
		Object.Destroy(viewport.gameObject);
	}
}
