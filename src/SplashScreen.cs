/*
 * Forwards the selection button to the manager, which opens the active fast or the fast picker.
 */
using UnityEngine;

public class SplashScreen : UIState
{
    // Use this for initialization
    void Start()
    {
   
    }

    protected override void OnSupression()
    {
        base.OnSupression();
    }

    protected override void OnUnsupressed()
    {
        base.OnUnsupressed();
    }

    public void ActivateSelection()
    {
        (Manager as SplashManager).PushFastOrSelect();
    }
}
