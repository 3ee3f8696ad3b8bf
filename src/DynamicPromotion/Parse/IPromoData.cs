/*
 * Read-only promotion data: banner image strings, product ID, items, and the title, body and
 * subtext strings.
 */
using UnityEngine;
using DynamicPromotion.Parse.Implementation;

namespace DynamicPromotion.Parse
{
    public interface IPromoData
    {
        string outsideBannerImage { get; }
        string insideBannerImage { get; }
        string productID { get; }
        PromoItems items { get; }
        string titleText { get; }
        string bodyText { get; }
        string bodySubText { get; }
    }
}
