// Stand-in for Unity's UI package (UnityEngine.UI, UnityEngine.EventSystems): the components the
// scripts read and write. Nothing is drawn.
namespace UnityEngine.EventSystems {
	public class UIBehaviour : MonoBehaviour {
		protected virtual void Awake() { }
		protected virtual void Start() { }
	}
}

namespace UnityEngine.UI {
	public class Graphic : EventSystems.UIBehaviour {
		public Color color { get; set; } = Color.white;
	}

	public class Text : Graphic {
		public string text { get; set; } = string.Empty;
	}

	public class Image : Graphic { }

	public class Button : EventSystems.UIBehaviour {
		public bool interactable { get; set; } = true;
	}

	public class ScrollRect : EventSystems.UIBehaviour {
		public Vector2 normalizedPosition { get; set; }
	}

	public class HorizontalLayoutGroup : EventSystems.UIBehaviour {
		public float spacing { get; set; }
	}
}
