/*
 * Holds the view of one inventory grid slot: its grid position, game object, and the icon, text,
 * flag-image, tooltip and durability-bar widgets drawn on it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuickStack {
    class Element {
        public Vector2i m_pos;
        public GameObject m_go;
        public Image m_icon;
        public Text m_amount;
        public Text m_quality;
        public Image m_equiped;
        public Image m_queued;
        public GameObject m_selected;
        public Image m_noteleport;
        public UITooltip m_tooltip;
        public GuiBar m_durability;
        public bool m_used;
    }
}
