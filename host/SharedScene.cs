// What the scenes and the screen prefabs hold for store, support, rating, app links, ads and scene switching: only the values the
// code reads from a scene.
using UnityEngine;
using static Scenes;
using UnityEngine.UI;

public static class SharedScene
{
    /// <summary>A prefab was made for a serialized field: set what that prefab holds.</summary>
    public static void Prefab(Component template)
    {
        // The workout settings hold the account panel, with its privacy link (A11).
        if (template is WorkoutSettings && template.GetComponentsInChildren<WorkoutAccountHandler>(true).Length == 0)
        {
            Child(template, "Account").AddComponent<WorkoutAccountHandler>();
        }
        // A settings row, so that the workout part's rows can be tried inside a diet app (A19).
        if (template is WorkoutSettings && template.GetComponentsInChildren<ChangeVariableButton>(true).Length == 0)
        {
            ChangeVariableButton row = Child(template, "FullName").AddComponent<ChangeVariableButton>();
            row.VariableName = "fullname";
            row.PopupMessage = "Your Name";
        }
        // The store screens' buttons, each with its product (A12, A13).
        if (template is IAPMenu menu)
        {
            menu.ProDietParent = Parent(menu, "ProDietParent", "pro", "Pro {0}");
            menu.ProDietFastParent = Parent(menu, "ProDietFastParent", "fastpro", "Pro + Fasting {0}");
            menu.FastUpgradeParent = Parent(menu, "FastUpgradeParent", "fastupgrade", "Fasting upgrade {0}");
            Buy(menu.gameObject, "Restore", string.Empty, "Restore Purchases").RestoreButton = true;
        }
        // The help screen's FAQ entry, with its answer (A15).
        if (template is HelpMenu help)
        {
            help.FAQButton = Child(help, "FAQButton");
            help.FAQButton.AddComponent<FaqButton>().Answer = "Tap a food when you eat it. The numbers show what is left of today's goals.";
        }
        // The rating prompt's five stars and this product's store page (A16).
        if (template is RatingPopup rating)
        {
            rating.Stars = new Image[5];
            for (int i = 0; i < 5; i++)
            {
                rating.Stars[i] = Child(rating, "Star" + (i + 1)).AddComponent<Image>();
            }
            rating.Links = new[] { new RatingLinks { AppName = Application.productName, AndroidPackage = "com.example.ss" + Application.productName.ToLowerInvariant() } };
        }
        // The menus' switch buttons carry a label (A19); the diet menu plays the maker's video ad (A17).
        if (template is MainMenu mainMenu)
        {
            mainMenu.SwitchToFastButton = Label(mainMenu, "SwitchToFastButton", "Fasting");
            mainMenu.SwitchToWorkoutButton = Label(mainMenu, "SwitchToWorkoutButton", "Workout");
            Child(mainMenu, "VideoAd").AddComponent<BelmelorCustomAd>().GoogleSKU = "com.example.videoad";
        }
        if (template is FastingMainMenu fastingMenu)
        {
            fastingMenu.SwitchAppsButton = Label(fastingMenu, "SwitchAppsButton", string.Empty);
        }
        if (template is WorkoutMainMenu workoutMenu)
        {
            workoutMenu.SwitchAppsButton = Label(workoutMenu, "SwitchAppsButton", string.Empty);
        }
        // The ad window's countdown text, and its button to buy the ads away (A18).
        if (template is AdLoadingWindow adWindow)
        {
            adWindow.StatusMessage = Text(adWindow.gameObject, "StatusMessage", "Your ad starts in {0}");
            Buy(adWindow.gameObject, "RemoveAds", "pro", "Remove ads {0}");
        }
        // The progress photos' previews keep the picture's proportions (A20).
        if (template is SelfieWindow selfie)
        {
            selfie.PreviewImage = Picture(selfie, "PreviewImage");
        }
        if (template is WorkoutSelfieWindow workoutSelfie)
        {
            workoutSelfie.PreviewImage = Picture(workoutSelfie, "PreviewImage");
        }
        if (template is ComparisonScreen comparison)
        {
            comparison.LeftImage = Picture(comparison, "LeftImage");
            comparison.RightImage = Picture(comparison, "RightImage");
        }
        if (template is UpgradeScreen upgrade)
        {
            upgrade.TopButton = Buy(upgrade.gameObject, "TopButton", "fasting_pro", "Fasting Pro {0}").GetComponent<Button>();
        }
        if (template is WorkoutUpgrade workoutUpgrade)
        {
            workoutUpgrade.TopButton = Buy(workoutUpgrade.gameObject, "TopButton", "pro", "Pro {0}").GetComponent<Button>();
        }
    }

    /// <summary>A scene's builder has run: add or set what that scene holds.</summary>
    public static void Scene(int buildIndex)
    {
        // The diet toolbar's store button has a label, "Upgraded" once all is bought (A12).
        if (buildIndex == 1 && Toolbar.Instance != null)
        {
            Text(Toolbar.Instance.StoreButton.gameObject, "Label", "Store");
        }
    }

    static RawImage Picture(Component owner, string name)
    {
        GameObject picture = Child(owner, name);
        picture.AddComponent<AspectRatioFitter>();
        return picture.AddComponent<RawImage>();
    }

    static RectTransform Label(Component owner, string name, string text)
    {
        GameObject button = Child(owner, name);
        Text(button, "Label", text);
        return (RectTransform)button.transform;
    }

    static RectTransform Parent(Component owner, string name, string sku, string label)
    {
        GameObject parent = Child(owner, name);
        Buy(parent, "Buy", sku, label);
        return (RectTransform)parent.transform;
    }

    /// <summary>A store button: its product and its label, where "{0}" takes the price.</summary>
    static IAPButton Buy(GameObject owner, string name, string sku, string label)
    {
        GameObject button = Child(owner.transform, name);
        Text(button, "Label", label);
        IAPButton buy = button.AddComponent<IAPButton>();
        buy.SKU = sku;
        return buy;
    }

}
