/*
 * At Start, writes the Text property, which returns EnglishText, into a Text component on the same
 * object when one exists and SetOnStart is true.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedString : MonoBehaviour
{
    public int StringID;
    public string EnglishText = string.Empty;
    public bool SetOnStart = true;

    public LocalizedString(int id)
    {
        StringID = id;
    }

    void Start()
    {
        Text attached = GetComponent<Text>();
        if (attached != null && SetOnStart)
        {
            attached.text = Text;
        }
    }

    public string Text
    {
        get
        {
            return EnglishText;
        }
    }
}
