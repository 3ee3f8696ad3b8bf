/*
 * Holds one promotion as read from JSON: two banner image URLs, a product id for each platform,
 * the item counts granted and three texts. Each property is bound to its JSON key explicitly, and
 * productID is left out of serialization because it is derived.
 */
using System;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using UnityEngine;

namespace DynamicPromotion.Parse.Implementation
{
    [Serializable]
    public struct PromoData : IPromoData
    {
        [ShowInInspector]
        [JsonProperty("outsideBannerImage")]
        public string outsideBannerImage { get; set; }

        [ShowInInspector]
        [JsonProperty("insideBannerImage")]
        public string insideBannerImage { get; set; }

        [ShowInInspector]
        [JsonProperty("PID_android")]
        public string PID_android { get; set; }

        [ShowInInspector]
        [JsonProperty("PID_iOS")]
        public string PID_iOS { get; set; }

        [ShowInInspector]
        [JsonProperty("items")]
        public PromoItems items { get; set; }

        [ShowInInspector]
        [JsonProperty("titleText")]
        public string titleText { get; set; }

        [ShowInInspector]
        [JsonProperty("bodyText")]
        public string bodyText { get; set; }

        [ShowInInspector]
        [JsonProperty("bodySubText")]
        public string bodySubText { get; set; }

        /// <summary>
        /// Returns the iOS product id on iPhone and the Android one elsewhere.
        /// </summary>
        [JsonIgnore]
        public string productID
        {
            // Decided at runtime, so the editor and Android players both get PID_android.
            get => Application.platform == RuntimePlatform.IPhonePlayer ? PID_iOS : PID_android;
        }
    }
}
