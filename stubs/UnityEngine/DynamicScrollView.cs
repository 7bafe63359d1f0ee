// Stand-in for the base of Velvero's dynamic scroll view (Velvero.DynamicScrollView), which the
// vendored DynamicVScrollView extends: it keeps only enough copies of itemPrototype to fill the
// viewport and recycles them as the content scrolls.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Velvero {
	public interface IDynamicScrollViewItem {
		void onUpdateItem(int index);
	}

	public abstract class DynamicScrollView : UIBehaviour {
		public enum Direction { Vertical }

		public int totalItemCount = 99;
		public RectTransform viewportRect;
		public RectTransform contentRect;
		public RectTransform itemPrototype;
		protected Direction direction = Direction.Vertical;

		protected abstract float contentAnchoredPosition { get; set; }
		protected abstract float contentSize { get; }
		protected abstract float viewportSize { get; }
		protected abstract float itemSize { get; }

		readonly List<RectTransform> items = new List<RectTransform>();
		readonly List<int> indices = new List<int>();
		int firstIndex = -1;

		public virtual void init() {
			foreach (RectTransform item in items) Destroy(item.gameObject);
			items.Clear();
			indices.Clear();
			int count = Mathf.Min(totalItemCount, (int)System.Math.Ceiling(viewportSize / itemSize) + 1);
			Vector2 size = contentRect.sizeDelta;
			float length = itemSize * totalItemCount;
			contentRect.sizeDelta = new Vector2(size.x, length);
			itemPrototype.gameObject.SetActive(false);
			for (int i = 0; i < count; i++) {
				GameObject copy = Instantiate(itemPrototype.gameObject, contentRect);
				copy.SetActive(true);
				items.Add((RectTransform)copy.transform);
				indices.Add(-1);
			}
			firstIndex = -1;
			Refresh();
		}

		protected override void Start() {
			base.Start();
			init();
		}

		void Update() {
			Refresh();
		}

		// Copies whose index left the visible range move to the other end and show a new index.
		void Refresh() {
			// The content's anchored position goes negative as the view scrolls forward.
			int first = Mathf.Clamp((int)(-contentAnchoredPosition / itemSize), 0, Mathf.Max(0, totalItemCount - items.Count));
			if (first == firstIndex) return;
			firstIndex = first;
			var free = new Queue<int>();
			for (int i = 0; i < items.Count; i++) {
				if (indices[i] < first || indices[i] >= first + items.Count) free.Enqueue(i);
			}
			for (int index = first; index < first + items.Count; index++) {
				if (indices.Contains(index)) continue;
				int i = free.Dequeue();
				indices[i] = index;
				float pos = index * itemSize;
				items[i].anchoredPosition = new Vector2(0, -pos);
				items[i].GetComponent<IDynamicScrollViewItem>()?.onUpdateItem(index);
			}
		}
	}
}
