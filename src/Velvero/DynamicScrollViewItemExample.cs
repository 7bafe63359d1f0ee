/*
 * Example list item that, given the index it now shows, writes a one-based three-digit name and
 * alternates two background colors.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// Example code implementing the IDynamicScrollViewItem interface.
namespace Velvero {
    public class DynamicScrollViewItemExample : UIBehaviour, IDynamicScrollViewItem {

        public Text title;
        public Image background;

        private readonly Color[] colors = new Color[] { Color.cyan, Color.green };

        public void onUpdateItem(int index) {
            // Index 0 gives "Name001".
            title.text = string.Format("Name{0:d3}", (index + 1));
            // Abs keeps the remainder non-negative, so even indices are cyan and odd ones green;
            // index 3 gives green.
            background.color = colors[Mathf.Abs(index) % colors.Length];
        }
    }
}
