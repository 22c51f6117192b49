/*
 * Round-trips random values through a SaveableSyncObject, once per pass, from a coroutine started
 * in Start. Each pass stores a bool, string, int, float, string array and DateTime under fixed
 * keys and sets Dirty. It then captures SavePath, waits one second, loads a new object from that
 * path with CreateFromFile, and compares each value with the original. Both passes and failures
 * are logged with Debug.LogError, and a failed load ends the whole run.
 */
#region

using System;
using System.Collections;
using UnityEngine;

#endregion

#region

#endregion

public class SaveableTestScript : MonoBehaviour
{
    /// <summary>
    /// Number of passes to run; zero or a negative value means the loop body never executes.
    /// </summary>
    public int TestCount = 1;
    private void Start()
    {
        StartCoroutine(RunTests());
    }

    private IEnumerator RunTests()
    {
        // Delays the first pass by one frame, until after Start has returned.
        yield return null;
        for (int i = 1; i <= TestCount; i++)
        {
            Debug.Log("Running Saveable Test " + i);

            bool testBool=true;
            string testString="Success!";
            // The integer overload excludes its upper bound, so this yields 1 to 999, while the
            // float overload below includes both ends, 0.1 to 1.
            int testInt=UnityEngine.Random.Range(1, 1000);
            float testFloat = UnityEngine.Random.Range(0.1f, 1f);
            DateTime testDate = DateTime.Now;
            string[] testStringArray = new string[5];
            for (int a = 0; a < 5; a++)
            {
                testStringArray[a]= UnityEngine.Random.Range(1, 1000).ToString();
            }
            SaveableSyncObject testObj = new SaveableSyncObject();
            testObj.Set("TestBool", testBool);
            testObj.Set("TestString", testString);
            testObj.Set("TestInt", testInt);
            testObj.Set("TestFloat", testFloat);
            testObj.Set("TestStringArray", testStringArray);
            testObj.Set("TestDate", testDate);

            testObj.Dirty = true;
            // The path is captured before the wait so the reload reads the same file that was just
            // marked dirty.
            string filename = testObj.SavePath;
            Debug.Log("SAVING: " + filename);
            yield return new WaitForSeconds(1);

            Debug.Log("Beginning Read " + i);
            // From here, every comparison runs against the reloaded instance, not the one that was
            // filled in above.
            testObj = SaveableSyncObject.CreateFromFile<SaveableSyncObject>(filename);

            if (testObj == null)
            {
                Debug.LogError(filename + " doesn't exist!");
                // Ends the coroutine, so any remaining passes are skipped.
                yield break;
            }
            if (testObj.Get<bool>("TestBool") != testBool)
            {
                Debug.LogError("Bool Test Failed! " + testObj.Get<bool>("TestBool"));
            }
            else
            {
                Debug.LogError("Bool Passed Test");
            }
            if (testObj.Get<string>("TestString") != testString)
            {
                Debug.LogError("String Test Failed!" + testObj.Get<string>("TestString"));
            }
            else
            {
                Debug.LogError("String Passed Test");
            }
            if (testObj.Get<int>("TestInt") != testInt)
            {
                Debug.LogError("Int Test Failed! " + testObj.Get<int>("TestInt"));
            }
            else
            {
                Debug.LogError("Int Passed Test");
            }
            // The tolerance is smaller than one float step in this range (about 6e-8 just below
            // 1), so this effectively demands an exact bit match.
            if (Mathf.Abs(testObj.Get<float>("TestFloat") - testFloat) > 0.00000001f)
            {
                Debug.LogError("Float Test Failed! " + testObj.Get<float>("TestFloat")+" vs "+testFloat+ " diff is "+Mathf.Abs(testObj.Get<float>("TestFloat") - testFloat).ToString());
            }
            else
            {
                Debug.LogError("Float Passed Test");
            }
            bool arrayFailed = false;
            string[] testOutStringArray = testObj.Get<string[]>("TestStringArray");
            // A length mismatch is flagged, but the loop still compares only the shared prefix;
            // for lengths 5 and 4 it checks four elements.
            if(testOutStringArray.Length!= testStringArray.Length)
            {
                arrayFailed = true;
            }
            for (int a = 0; a < testOutStringArray.Length && a < testStringArray.Length; a++)
            {
                if(testOutStringArray[a] != testStringArray[a])
                {
                    Debug.LogError("String Array Comparison failed! "+ testOutStringArray[a] +" != "+testStringArray[a]);
                    arrayFailed = true;
                }
            }
            if(!arrayFailed)
            {
                Debug.LogError("TestStringArray passed test!");
            }
            // DateTime equality compares ticks and ignores Kind, so the reload must keep full tick
            // precision.
            if (testObj.Get<DateTime>("TestDate") != testDate)
            {
                Debug.LogError("Date Test Failed! " + testObj.Get<DateTime>("TestDate"));
            }
            else
            {
                Debug.LogError("Date Test Passed!");
            }
            Debug.Log("Test "+i+" is complete!");
        }

    }
}
