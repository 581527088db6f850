// Stand-in for TextMesh Pro (text and input values and their change events are real; layout and rendering are plain).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Center, MidlineRight }

    public partial class TMP_Asset : ScriptableObject { }
    public partial class TMP_SpriteAsset : TMP_Asset { }

    public partial class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; }
        public TMP_SpriteAsset spriteAsset { get; set; }
        public bool autoSizeTextContainer { get; set; }
        public Color faceColor { get; set; } = Color.white;
        /// <summary>
        /// Always an empty Bounds at the origin in this stub. TextMesh Pro measures the laid-out
        /// text instead, so sizes read from this property are zero here.
        /// </summary>
        public Bounds textBounds => default;

        public float alpha
        {
            get => color.a;
            set { var c = color; c.a = value; color = c; }
        }

        /// <summary>
        /// Does nothing here. In TextMesh Pro it regenerates the text mesh at once, which also
        /// updates measurements such as textBounds.
        /// </summary>
        public void ForceMeshUpdate() { }
    }

    public partial class TextMeshProUGUI : TMP_Text { }
    public partial class TextMeshPro : TMP_Text { }

    public partial class TMP_InputField : Selectable
    {
        public partial class OnChangeEvent : UnityEvent<string> { }
        public partial class SubmitEvent : UnityEvent<string> { }

        string m_Text = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public partial class TMP_Dropdown : Selectable
    {
        public partial class DropdownEvent : UnityEvent<int> { }
        public partial class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        int m_Value;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || options.Count == 0) return;
                m_Value = Math.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }
    }
}
