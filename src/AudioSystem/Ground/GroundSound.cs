/*
 * Tags a surface with a ground sound type; editor reset moves it to the ground-sound layer and
 * gives it a flat 1×0×1 box collider.
 */
using UnityEngine;

namespace AudioSystem.Ground
{
    public class GroundSound : MonoBehaviour
    {
        public GroundSoundType soundType;

        void Reset()
        {
            gameObject.layer = Layers.groundSound;
            var collider = GetComponent<BoxCollider>();
            if (collider == null)
                collider = gameObject.AddComponent<BoxCollider>();

            collider.size = new Vector3(1, 0, 1);
        }
    }
}
