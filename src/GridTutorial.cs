/*
 * Tutorial screen that hides the banner ad when it becomes active again and reveals its day or
 * calorie tutorial object on request.
 */
using UnityEngine;

public class GridTutorial : UIState
{

    public GameObject DayTutorial;
    public GameObject CalorieTutorial;

    protected override void OnUnsupressed()
    {
        base.OnUnsupressed();

        BelmelorNative.Instance.AdsHideBanner();
    }
    
    public void ShowDayTutorial()
    {
        DayTutorial.SetActive(true);
    }
    public void ShowCalorieTutorial()
    {
        CalorieTutorial.SetActive(true);
    }

}
