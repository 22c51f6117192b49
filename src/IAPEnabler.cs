/*
 * Shows or hides a target object every frame according to a saved pro flag, shown when pro if
 * EnabledWhenPro is set and hidden when pro otherwise.
 */
using UnityEngine;

public class IAPEnabler : MonoBehaviour {
    public bool TestPro;
    public bool EnabledWhenPro;
    public GameObject Target;

    const string c_proTest = "HasPro";

    void Awake () {
        if(Target == null) {
            Target = gameObject;
        }
        RunTest();
    }

	void Update () {
        RunTest();
    }

    void RunTest () {
        // Does nothing until a local user exists; with TestPro off, the target is never changed.
        if (Target == null || LocalUser.Instance == null) {
            return;
        }
        if(TestPro) {
            bool myPro = SaveSystem.GetBool(c_proTest, false);
            if(EnabledWhenPro) {
                // SetActive is called only when the state must change.
                if(Target.activeSelf != myPro) {
                    Target.SetActive( myPro );
                }
            } else {
                if(Target.activeSelf == myPro) {
                    Target.SetActive( !myPro );
                }
            }
        }
    }
}
