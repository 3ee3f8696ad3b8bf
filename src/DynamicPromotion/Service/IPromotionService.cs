/*
 * Promotion service state: readiness and availability flags, the current promotion data, and an
 * event raised on initialization.
 */
using System;
using UnityEngine;
using DynamicPromotion.Cache;
using DynamicPromotion.Parse;
using DynamicPromotion.Parse.Implementation;
using UniRx;

namespace DynamicPromotion.Service
{
    public interface IPromotionService
    {
        bool hasInitialized { get; }
        bool hasPromotion { get; }
        IPromoData promotionData { get; }
        event Action OnInitialized;
    }
}
