/*
 * Counts of bullets, lifes and coins a promotion grants, read from the nested "items" object of
 * the promotion JSON.
 */
using System;
using Newtonsoft.Json;
using Sirenix.OdinInspector;

namespace DynamicPromotion.Parse.Implementation
{
    [Serializable]
    public struct PromoItems
    {
        public PromoItems(int bullets, int lifes, int coins)
        {
            // Assigning the whole struct at once initializes this before any property is set,
            // which a struct constructor requires.
            this = new PromoItems
            {
                bullets = bullets,
                lifes = lifes,
                coins = coins
            };
        }

        [ShowInInspector]
        [JsonProperty("bullets")]
        public int bullets { get; set; }

        [ShowInInspector]
        [JsonProperty("lifes")]
        public int lifes { get; set; }

        [ShowInInspector]
        [JsonProperty("coins")]
        public int coins { get; set; }
    }
}
