/*
 * Shows a fixed answer text in an OK message when clicked.
 */
using UnityEngine;

public class FaqButton : MonoBehaviour
{
    
    public string Answer = string.Empty;
    public void Clicked()
    {
        Toolbar.Instance.ShowMessage(Answer, "OK", string.Empty);
    }
}
