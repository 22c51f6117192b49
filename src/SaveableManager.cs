/*
 * Base for managers whose local data can be wiped together through one static call.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class SaveableManager : MonoBehaviour
{
    public abstract void ClearAllLocalData();

    public static void ClearLocalDataForAllManagers()
    {
        // Calls each manager in s_managers in list order; changing the list during the loop
        // throws.
        foreach (SaveableManager manager in s_managers)
        {
            manager.ClearAllLocalData();
        }
    }

    protected static List<SaveableManager> s_managers = new List<SaveableManager>();
}
