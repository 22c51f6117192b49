/*
 * Moves IconParent between two preset positions, treating them as local or world coordinates
 * depending on LocalMove.
 */
using UnityEngine;


#pragma warning disable 649, 114
public class IconMovement : MonoBehaviour {

    public RectTransform IconParent;
    public Vector2 MovedInPosition;
    public Vector2 MovedOutPosition;
    /// <summary>
    /// True applies both positions relative to the parent; false applies them in world space.
    /// </summary>
    public bool LocalMove = true;

    public void MoveIconIn() {
        if (LocalMove) {
            IconParent.transform.localPosition = MovedInPosition;
        }
        else {
            IconParent.transform.position = MovedInPosition;
        }
    }

    public void MoveIconOut() {
        if (LocalMove) {
            IconParent.transform.localPosition = MovedOutPosition;
        }
        else {
            IconParent.transform.position = MovedOutPosition;
        }
    }
}
