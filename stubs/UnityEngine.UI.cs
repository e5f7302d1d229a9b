// Stand-in for Unity's UI module (UnityEngine.UI, UnityEngine.Events): the widgets the plugin and the
// game's screens use. A click is the host invoking a button's onClick; nothing is drawn.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        event UnityAction m_calls;

        public void AddListener(UnityAction call) => m_calls += call;
        public void Invoke() => m_calls?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Behaviour
    {
        public string text;
    }

    public class Button : Behaviour
    {
        public Events.UnityEvent onClick { get; } = new Events.UnityEvent();
    }
}
