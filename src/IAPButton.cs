/*
 * Sets up a Button to either restore purchases or buy the product named by SKU through
 * BelmelorStoreManager. On Start it hides itself when Android is false and adds the click
 * listener. For purchase buttons whose label contains {0}, it also formats the label with the
 * localized price. A coroutine then waits for the store to load, formats again from the saved
 * template, and can hide the button once a non-consumable is owned. Purchase logs an analytics
 * event before buying.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using System.Collections;
using UnityEngine.Analytics;
using System.Collections.Generic;

/// <summary>
/// A UI button that makes a purchase or restores previous purchases.
/// </summary>
[RequireComponent(typeof(Button))]
public class IAPButton : MonoBehaviour
{
    [Tooltip("The non-platform specific ID you setup in the Ultimate Mobile interface.")]
    public string SKU = string.Empty;

    [Tooltip("Does this button show on Android?")]
    public bool Android = true;
    [Tooltip("Does this button show on IOS?")]
    public bool iOS = true;
    [Tooltip("Restores previous purchases.")]
    public bool RestoreButton = false;
    [Tooltip("Shows a reward video instead of a purchase.")]
    public bool RewardButton = false;
    [Tooltip("If this product has been purchased the button will disappear instead of being disabled (non-consumables only)")]
    public bool RemoveButtonIfPurchased = false;

    

    private Text m_text = null;
    private string m_originalText = string.Empty;

    void Start()
    {
        // With Android false the object is deactivated before any listener is added.
        if (Android == false)
        {
            gameObject.SetActive(false);
            return;
        }

        // Add a listener to the button in code
        Button button = GetComponent<Button>();
        if (button)
        {
            //Setup the button to either do a restore or a purchase.
            if (RestoreButton)
            {
                button.onClick.AddListener(RestorePurchases);
            }
            else
            {
                button.onClick.AddListener(Purchase);
            }
        }

        m_text = GetComponentInChildren<Text>();

        if(RewardButton == false && RestoreButton == false)
        {
            // The raw label is kept as a template, since formatting m_text overwrites the {0}
            // placeholder needed for the second pass.
            m_originalText = m_text.text;

            if (m_originalText.Contains("{0}"))
            {
                // Formats immediately so the label does not show {0}, then the coroutine formats
                // again after the store has loaded.
                m_text.text = string.Format(m_text.text, BelmelorStoreManager.Instance.GetLocalizedPrice(SKU));
                StartCoroutine(CheckForPrice());
            }
        }
    }

    IEnumerator CheckForPrice()
    {
        // Wait for the store to finish loading to set the price.
        while (BelmelorStoreManager.Instance.StoreLoaded == false)
        {
            yield return null;
        }

        Debug.Log("BelmelorStore: Setting localized price");
        m_text.text = string.Format(m_originalText, BelmelorStoreManager.Instance.GetLocalizedPrice(SKU));

        // Consumables are never hidden here, since they can be bought again.
        if (BelmelorStoreManager.Instance.HasPurchased(SKU) && BelmelorStoreManager.Instance.IsConsumable(SKU) == false)
        {
            if (RemoveButtonIfPurchased)
            {
                gameObject.SetActive(false);
            }
        }
    }

    public void Purchase()
    {
        // Handles direct calls on a restore button; the Start listener already routes restore
        // buttons to RestorePurchases.
        if (RestoreButton)
        {
            RestorePurchases();
        }
        else
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            UIState state = GetComponentInParent<UIState>();
            if(state != null)
            {
                // The event parameter's key is the SKU and its value is the type name of the
                // nearest parent UIState; with no parent UIState the event has no parameters.
                parameters.Add(SKU, state.GetType().ToString());
            }

            UnityEngine.Analytics.Analytics.CustomEvent("Purchase", parameters);

            BelmelorStoreManager.Instance.Purchase(SKU);
        }
    }

    public void RestorePurchases()
    {
        BelmelorStoreManager.Instance.RestorePurchases();
    }
}
