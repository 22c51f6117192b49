/*
 * Holds one product's IDs for each store and its purchase type. StoreID picks the ID for the
 * running platform, using the Amazon or Google ID on Android depending on the store manager's
 * AmazonBuild flag.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

[Serializable]
public class IAPProduct
{
    public string ID = string.Empty;
    public string iOS_ID = string.Empty;
    public string Mac_ID = string.Empty;
    public string Google_ID = string.Empty;
    public string Amazon_ID = string.Empty;
    public ProductType IAPType = ProductType.NonConsumable;

    public string StoreID
    {
        get
        {
            string result = ID;
            // Platforms other than iPhone, macOS player and Android keep the generic ID.
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    result = iOS_ID;
                    break;
                case RuntimePlatform.OSXPlayer:
                    result = Mac_ID;
                    break;
                case RuntimePlatform.Android:
                    if (BelmelorStoreManager.Instance.AmazonBuild)
                    {
                        result = Amazon_ID;
                    }
                    else
                    {
                        result = Google_ID;
                    }
                    break;
            }
            return result;
        }
    }

    public IDs GetIDS()
    {
        IDs ids = new IDs();
        return ids;
    }
}
