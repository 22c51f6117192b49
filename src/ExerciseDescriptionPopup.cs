using UnityEngine;
using Parse;
using UnityEngine.UI;

/// <summary>
/// Popup showing an exercise's name, description and optional icon.
/// </summary>
public class ExerciseDescriptionPopup : UIState
{
    public Text TitleText;
    public Text DescriptionText;
    public Image ExerciseIcon;

    #region public methods

    /// <summary>
    /// A null icon hides the image instead of showing a stale sprite.
    /// </summary>
    public void SetUpDescription(string name_, string description_, Sprite icon_)
    {
        this.TitleText.text           = name_;
        this.DescriptionText.text     = description_;

        // Set the new icon. If there is none, set the image active to false.
        if (icon_ != null)
        {
            this.ExerciseIcon.sprite  = icon_;
            this.ExerciseIcon.gameObject.SetActive(true);
        }
        else
            this.ExerciseIcon.gameObject.SetActive(false);

    }

    #endregion
}
