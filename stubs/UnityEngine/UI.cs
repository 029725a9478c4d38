// Stand-in for Unity's UI components. Nothing is drawn: a Text prints its new text on the console instead.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// Image and Button only store values and listeners; fillAmount keeps any value, whereas
    /// Unity's Image clamps it to 0..1.
    /// </summary>
    public class Image : Behaviour
    {
        public Color color { get; set; }

        public float fillAmount { get; set; }
    }

    public class Text : Behaviour
    {
        string shown = string.Empty;

        public string text
        {
            get { return shown; }
            set
            {
                if ((value ?? string.Empty) == shown)
                {
                    return;
                }
                shown = value ?? string.Empty;
                Console.WriteLine("[" + gameObject.name + "] " + shown);
            }
        }
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent
        {
            readonly List<Action> calls = new List<Action>();

            public void AddListener(Action call)
            {
                calls.Add(call);
            }

            public void Invoke()
            {
                foreach (Action call in calls.ToArray())
                {
                    call();
                }
            }
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }
}
