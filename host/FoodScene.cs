// What the scenes and the screen prefabs hold for finding, scanning and making foods and meals: only the values the
// code reads from a scene.
using UnityEngine;
using UnityEngine.UI;

public static class FoodScene
{
    /// <summary>A prefab was made for a serialized field: set what that prefab holds.</summary>
    public static void Prefab(Component template)
    {
        if (template is CalculatorWindow calculator)
        {
            // The search panel's clear (X) and search (magnifying glass) buttons.
            calculator.SearchField = Child<InputField>(calculator, "SearchField");
            Child<Button>(calculator.SearchField, "Clear");
            Child<Button>(calculator.SearchField, "PerformSearch");
        }
        if (template is VerifyNutritionWindow verify)
        {
            // A card is a tappable nutrition label; the grid starts with the "new food" card, which
            // LoadResults moves behind the cards it adds.
            Component card = StandIn.Engine.Template(typeof(NutritionCardButton));
            card.gameObject.AddComponent<NutritionLabel>();
            verify.NutritionPrefab = card.gameObject;
            verify.Grid = Child<RectTransform>(verify, "Grid");
            Child<NutritionCardButton>(verify.Grid, "NewFood");
        }
        if (template is NutritionEditorWindow editor)
        {
            editor.Label = Child<NutritionLabel>(editor, "Label");
        }
        if (template is CustomFoodWindow foods)
        {
            // The list: the top buttons, then the open "My Foods", "Meals" and "Scanned" headers.
            foods.FoodGrid = Child<RectTransform>(foods, "FoodGrid");
            Child<RectTransform>(foods.FoodGrid, "TopButtons");
            foreach (string header in new[] { "FoodLabel", "MealLabel", "ScanLabel" })
            {
                Child<Expandable>(foods.FoodGrid, header).StartExpanded = true;
            }
        }
        if (template is IconPickerWindow picker)
        {
            // The "new picture" button, ahead of the grid of library icons.
            Child<IconPickerButton>(picker, "TakePicture");
        }
        if (template is FoodButton cell && cell.MealButtonText == null)
        {
            // The meal-label button, which a meal creator's cell hides.
            cell.MealButtonText = Child<Text>(Child<Button>(cell, "MealButton"), "Label");
        }
    }

    /// <summary>A scene's builder has run: add or set what that scene holds.</summary>
    public static void Scene(int buildIndex)
    {
        Toolbar toolbar = Object.FindObjectOfType<Toolbar>();
        if (buildIndex != 1 || toolbar == null)
        {
            return;
        }
        // The barcode screen is the ScannerWindow; it finds the device camera on the main camera,
        // with the decoder on a child.
        toolbar.BarcodeScannerPrefab = (UIState)StandIn.Engine.Template(typeof(ScannerWindow));
        Camera camera = Camera.main ?? new GameObject("Main Camera").AddComponent<Camera>();
        camera.gameObject.AddComponent<DeviceCameraController>();
        Child<QRCodeDecodeController>(camera, "Decoder");
    }

    static T Child<T>(Component owner, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(owner.transform);
        return child.AddComponent<T>();
    }
}
