// Stand-in for Unity's immediate-mode GUI (GUI and GUILayout): draws nothing, records each text
// and answers the clicks, typing and slider moves the host queued for the pass.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public static Color color = Color.white;
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        internal static readonly List<string> s_texts = new List<string>();
        internal static readonly List<string> s_clicks = new List<string>();
        internal static readonly Dictionary<string, string> s_typed = new Dictionary<string, string>();
        internal static readonly Dictionary<int, float> s_slides = new Dictionary<int, float>();
        internal static int s_sliderIndex;

        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(string style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            s_texts.Add(text);
        }

        /// <summary>
        /// True only for a click the host queued on this text, and the first such button uses it
        /// up; Unity's answers mouse input.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            s_texts.Add(text);
            return s_clicks.Remove(text);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            s_texts.Add(text);
            return s_clicks.Remove(text) ? !value : value;
        }

        public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
        {
            s_texts.Add(text);
            string typed;
            if (s_typed.Remove(text, out typed))
            {
                return maxLength >= 0 && typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
            }
            return text;
        }

        public static string TextArea(string text, params GUILayoutOption[] options)
        {
            return TextField(text, -1, options);
        }

        /// <summary>
        /// Sliders are keyed by their order in the pass; Unity's follows the mouse.
        /// </summary>
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            float moved;
            if (s_slides.Remove(s_sliderIndex++, out moved))
            {
                return Mathf.Clamp(moved, leftValue, rightValue);
            }
            return value;
        }
    }
}
