// Plain stand-in for Unity's UI, EventSystems and SceneManagement (not Unity's code): the fields the
// game's scripts read and write; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Button : MonoBehaviour { }

    public class InputField : MonoBehaviour
    {
        public string text = "";
        public char asteriskChar = '*';
    }

    public class Dropdown : MonoBehaviour
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) => this.text = text;
        }

        public Text captionText;
        public List<OptionData> options = new List<OptionData>();
        int chosen;

        /// <summary>Setting it shows the chosen option's text in captionText.</summary>
        public int value
        {
            get => chosen;
            set
            {
                chosen = Math.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (captionText != null) captionText.text = chosen < options.Count ? options[chosen].text : "";
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            value = 0;
        }

        public void AddOptions(List<OptionData> list)
        {
            options.AddRange(list);
            value = chosen;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}

namespace UnityEngine.SceneManagement
{
    // PinCell and PlayUI import this namespace; nothing in it is called.
    public static class SceneManager { }
}
