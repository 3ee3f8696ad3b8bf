/*
 * Turns the promotion JSON from remote settings into promotion data, loads both banner sprites
 * into memory, then marks itself initialized and raises OnInitialized. Initialize does this at
 * once if remote settings are ready; otherwise it waits for their local data event. Listeners
 * should read promotionData and the banners only after OnInitialized. A failed banner fetch falls
 * back to the empty state, so OnInitialized still fires, with hasPromotion false.
 */
using System;
using DynamicPromotion.Cache;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using Zenject;
using DynamicPromotion.Parse;
using DynamicPromotion.Parse.Implementation;
using JetBrains.Annotations;

namespace DynamicPromotion.Service.Implementation
{
    public class PromotionService : IPromotionService, IInitializable
    {
        private readonly IRemoteSettings remoteSettings;
        private readonly IFileCache fileCache;

        public PromotionService(IRemoteSettings remoteSettings, IFileCache fileCache)
        {
            this.remoteSettings = remoteSettings;
            this.fileCache = fileCache;
        }

        public event Action OnInitialized;

        public bool hasInitialized { get; private set; }

        /// <summary>
        /// True whenever a PromoData was assigned, since the struct is boxed into a non-null
        /// reference.
        /// </summary>
        public bool hasPromotion => promotionData != null;

        [CanBeNull]
        public IPromoData promotionData { get; private set; }

        /// <summary>
        /// Zenject calls this for IInitializable bindings.
        /// </summary>
        public void Initialize()
        {
            if (remoteSettings.isInitialized)
            {
                Internal_Initialize();
            }
            else
            {
                remoteSettings.OnLocalDataInitialized += Internal_Initialize;
            }
        }

        private void Internal_Initialize()
        {
            if (remoteSettings.hasPromotion)
            {
                ProcessPromotion(ParsePromotionJson(remoteSettings.promotionJson));
            }
            else
            {
                ProcessPromotion(null);
            }
        }

        public void ProcessPromotion([CanBeNull] IPromoData promoData)
        {
            if (promoData != null)
            {
                // Set before the banners load, so promotionData is visible while hasInitialized is
                // still false.
                promotionData = promoData;

                // Both banners are fetched one after the other and kept in memory. Initialization
                // is reported only after the inside banner emits, so listeners can read both
                // sprites from memory; a failed fetch initializes with no promotion.
                fileCache.Fetch(promoData.outsideBannerImage, true)
                    .ContinueWith(_ => fileCache.Fetch(promoData.insideBannerImage, true))
                    .Subscribe(_ =>
                    {
                        Debug.Log("Promotion Service Initialized with promotion");
                        hasInitialized = true;
                        OnInitialized?.Invoke();
                    }, error => ProcessPromotion(null));
            }
            else
            {
                Debug.Log("Promotion Service Initialized Empty");
                // Cleared here too, because the error path reaches this branch after a promotion
                // was already stored.
                promotionData = null;
                hasInitialized = true;
                OnInitialized?.Invoke();
            }
        }

        public PromoData ParsePromotionJson(string json)
        {
            if (!string.IsNullOrEmpty(json))
            {
                return JsonConvert.DeserializeObject<PromoData>(json);
            }

            // Empty or null JSON yields a default struct whose strings are all null and whose item
            // counts are zero.
            return new PromoData();
        }
    }

}
