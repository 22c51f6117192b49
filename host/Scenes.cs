// The scenes' part: what each of the product's Unity scenes holds, built from code. Scene 0 holds
// the persistent objects, scene 1 the product's main screen stack, scenes 2 and 3 the fasting and
// workout parts of a diet app. Only the values that the code reads from a scene are set here; every
// other serialized field is filled by the engine stand-in.
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    public static void Register(string product)
    {
        Engine.TemplateMade += ScreenPrefab;
        Register(0, BuildStartup);
        if (product == "Fasting")
        {
            Register(1, BuildFasting);
        }
        else if (product == "Workout")
        {
            Register(1, BuildWorkout);
        }
        else
        {
            Register(1, BuildDiet);
        }
        Register(2, BuildFasting);
        Register(3, BuildWorkout);
    }

    static void Register(int buildIndex, System.Action build)
    {
        Engine.RegisterScene(buildIndex, () =>
        {
            build();
            AccountScene.Scene(buildIndex);
            DiaryScene.Scene(buildIndex);
            FoodScene.Scene(buildIndex);
            GoalScene.Scene(buildIndex);
            FastingScene.Scene(buildIndex);
            WorkoutScene.Scene(buildIndex);
            SharedScene.Scene(buildIndex);
            SpareScene.Scene(buildIndex);
        });
    }

    /// <summary>Every screen prefab fades in and out through its AlphaControl; each area adds its own values.</summary>
    static void ScreenPrefab(Component template)
    {
        if (template is UIState)
        {
            template.gameObject.AddComponent<AlphaControl>();
        }
        // A dialog's option labels sit on their own buttons, which Popup.Setup shows and hides.
        if (template is Popup popup)
        {
            popup.OptionButton1 = Text(Child(popup, "Button1").AddComponent<Button>(), "Label", string.Empty);
            popup.OptionButton2 = Text(Child(popup, "Button2").AddComponent<Button>(), "Label", string.Empty);
            popup.OptionButton3 = Text(Child(popup, "Button3").AddComponent<Button>(), "Label", string.Empty);
        }
        AccountScene.Prefab(template);
        DiaryScene.Prefab(template);
        FoodScene.Prefab(template);
        GoalScene.Prefab(template);
        FastingScene.Prefab(template);
        WorkoutScene.Prefab(template);
        SharedScene.Prefab(template);
        SpareScene.Prefab(template);
    }

    /// <summary>
    /// Scene 0: the persistent object with the director, the user, the server and the data
    /// managers, and a plain screen stack for the tutorial and the password popup. The store
    /// manager wakes before BelmelorNative, which hands it the product list.
    /// </summary>
    static void BuildStartup()
    {
        GameObject core = new GameObject("Core");
        core.SetActive(false);
        core.AddComponent<PersistentObject>();
        core.AddComponent<BelmelorStoreManager>();
        BelmelorNative native = core.AddComponent<BelmelorNative>();
        native.myApps = new List<BelmelorNative.CoreAppInfo> { AppInfo(Application.productName) };
        core.AddComponent<LocalUser>();
        core.AddComponent<FitnessUser>();
        core.AddComponent<FitnessLibrary>();
        core.AddComponent<Server>();
        core.AddComponent<ConnectionMonitor>();
        core.AddComponent<FoodDatabase>();
        core.AddComponent<FoodLogManager>();
        core.AddComponent<FastLogManager>();
        core.AddComponent<ExerciseDatabase>();
        core.AddComponent<ExerciseLogManager>();
        core.AddComponent<IconManager>();
        core.AddComponent<StartupDirector>();
        core.SetActive(true);

        new GameObject("StartupScreens").AddComponent<UIManager>();
    }

    static void BuildDiet()
    {
        GameObject go = new GameObject("Toolbar");
        go.SetActive(false);
        Toolbar toolbar = go.AddComponent<Toolbar>();
        CalculatorWindow calculator = (CalculatorWindow)Engine.Template(typeof(CalculatorWindow));
        calculator.BankText = Text(calculator, "BankText", "0");
        toolbar.DefaultState = calculator;
        go.SetActive(true);
    }

    static void BuildFasting()
    {
        new GameObject("SplashManager").AddComponent<SplashManager>();
    }

    static void BuildWorkout()
    {
        new GameObject("WorkoutToolbar").AddComponent<WorkoutToolbar>();
    }

    /// <summary>A child object of a scene object or prefab.</summary>
    public static GameObject Child(Component owner, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(owner.transform);
        return child;
    }

    public static GameObject Child(GameObject owner, string name)
    {
        return Child(owner.transform, name);
    }

    /// <summary>A Text child of a scene object or prefab, holding what the scene holds.</summary>
    public static Text Text(Component owner, string name, string text)
    {
        Text label = Child(owner, name).AddComponent<Text>();
        label.text = text;
        return label;
    }

    public static Text Text(GameObject owner, string name, string text)
    {
        return Text(owner.transform, name, text);
    }

    /// <summary>
    /// The product's entry in BelmelorNative.myApps: its name and its in-app products, with one id
    /// per store.
    /// </summary>
    static BelmelorNative.CoreAppInfo AppInfo(string product)
    {
        List<IAPProduct> products = new List<IAPProduct>();
        foreach (string id in new[] { "pro", "fasting_pro", "fastpro", "fastupgrade" })
        {
            string storeId = "com.example." + product.ToLowerInvariant() + "." + id;
            products.Add(new IAPProduct { ID = id, iOS_ID = storeId, Mac_ID = storeId, Google_ID = storeId, Amazon_ID = storeId });
        }
        return new BelmelorNative.CoreAppInfo { m_appName = product, m_AppProducts = products };
    }
}
