// Stands in for NGUI's Localization: texts by key from "key = value" lines of the first language file.
using System.Collections.Generic;
using UnityEngine;

public class Localization : MonoBehaviour
{
    public static Localization instance;
    public TextAsset[] languages;

    Dictionary<string, string> m_texts = new Dictionary<string, string>();

    void Awake()
    {
        instance = this;
        if (languages.Length > 0)
        {
            foreach (string line in languages[0].text.Split('\n'))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    m_texts[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }
    }

    /// <summary>
    /// An unknown key comes back as itself.
    /// </summary>
    public string Get(string key)
    {
        string value;
        return m_texts.TryGetValue(key, out value) ? value : key;
    }
}
