// Stand-in for Unity's UI and event system (UnityEngine.UI, UnityEngine.EventSystems): texts, images,
// buttons and the pointer handlers, as far as the game's scripts use them. The host invokes the
// buttons' onClick and calls the pointer handlers as the event system would.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public sealed class Text : Behaviour
    {
        public string text;
    }

    public sealed class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public sealed class Button : Behaviour
    {
        public readonly ButtonClickedEvent onClick = new ButtonClickedEvent();

        public sealed class ButtonClickedEvent
        {
            readonly List<System.Action> listeners = new List<System.Action>();

            public void AddListener(System.Action call)
            {
                listeners.Add(call);
            }

            public void Invoke()
            {
                foreach (System.Action call in listeners.ToArray())
                {
                    call();
                }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
