/*
 * Describes in-app products and the fixed catalog that purchases are matched against. A product's
 * id is its enum name. PlatformSpecificId prefixes that id with "appstore." on iPhone and macOS
 * players and uses the bare id on every other platform. GetStoreItems builds a fresh three-item
 * list on each call.
 */
using System.Collections.Generic;
using UnityEngine;

public class IAPProduct
{
    public IAPProduct(IAPProductsType type, string description, int validityInDays)
    {
        Type = type;
        Description = description;
        ValidityInDays = validityInDays;
    }

    public IAPProductsType Type { get; set; }

    public string Description { get; set; }

    public int ValidityInDays { get; set; }

    /// <summary>
    /// The enum member name, such as "xpboost_quantity1".
    /// </summary>
    public string Id { get { return Type.ToString(); } }

    public string AppStoreId
    {
        get { return string.Format("appstore.{0}", Id); }
    }

    public string PlayStoreId
    {
        get { return string.Format("playstore.{0}", Id); }
    }

    public string PlatformSpecificId
    {
        get
        {
            // On an iPhone, xpboost_quantity1 becomes "appstore.xpboost_quantity1"; on Android the
            // bare id is returned, not PlayStoreId.
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    return AppStoreId;

                case RuntimePlatform.OSXPlayer:
                    return AppStoreId;

                case RuntimePlatform.Android:
                    return Id;

                case RuntimePlatform.WindowsEditor:
                    return Id;

                case RuntimePlatform.WindowsPlayer:
                    return Id;

                default:
                    return Id;
            }
        }
    }

    /// <summary>
    /// A new list each call, so a caller changing it cannot alter the catalog other callers see;
    /// each entry has a validity of 100 days.
    /// </summary>
    public static List<IAPProduct> GetStoreItems()
    {
        return new List<IAPProduct>()
        {
           new IAPProduct(IAPProductsType.lifeline5050_quantity1, "Lifeline to Remove Two Answers", 100),
           new IAPProduct(IAPProductsType.lifelineswap_quantity1, "Lifeline to Swap Questions", 100),
           new IAPProduct(IAPProductsType.xpboost_quantity1, "Double XP Points for 30 minutes", 100),
        };
    }
}
