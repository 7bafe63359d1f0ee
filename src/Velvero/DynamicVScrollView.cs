/*
 * Vertical form of the dynamic scroll view. It maps the base class's position and sizes onto the y
 * axis and heights, and sets the direction to vertical in both Awake and init.
 */
using UnityEngine;

namespace Velvero {
    [AddComponentMenu("UI/Dynamic V Scroll View")]
    public class DynamicVScrollView : DynamicScrollView {

        protected override float contentAnchoredPosition {
            get {
                // The base class sees negated y, so an anchored y of -50 reads as 50; the setter
                // negates back and leaves x unchanged.
                return -contentRect.anchoredPosition.y;
            }
            set {
                contentRect.anchoredPosition = new Vector2(contentRect.anchoredPosition.x, -value);
            }
        }

        protected override float contentSize {
            get {
                return contentRect.rect.height;
            }
        }

        protected override float viewportSize {
            get {
                return viewportRect.rect.height;
            }
        }

        protected override float itemSize {
            get {
                // Item size comes only from the prototype, so all items share one height.
                return itemPrototype.rect.height;
            }
        }

        public override void init() {
            direction = Direction.Vertical;
            base.init();
        }

        protected override void Awake() {
            base.Awake();
            direction = Direction.Vertical;
        }

        protected override void Start() {
            base.Start();
        }
    }
}
