/*
 * Drives a zombie's Animator. Awake caches the Animator, isEating reads and writes its bool
 * parameter, and Attack sets eating before firing the attack trigger.
 */
using UnityEngine;

namespace Entities.Human.Zombie
{
    [RequireComponent(typeof(Animator))]
    public class ZombieAnimation : MonoBehaviour
    {
        public Animator animator { get; set; }

        public bool isEating
        {
            get => animator.GetBool(Key.isEating);
            set => animator.SetBool(Key.isEating, value);
        }

        private void Awake()
        {
            animator = GetComponent<Animator>();
        }
        public void Attack()
        {
            isEating = true;
            animator.SetTrigger(Key.onAttack);
        }
    }
    
    /// <summary>
    /// Parameter IDs are hashed once from the field names themselves, so renaming a field changes
    /// which Animator parameter it targets.
    /// </summary>
    internal static class Key
    {
        public static readonly int isEating = Animator.StringToHash(nameof(isEating));
        public static readonly int onAttack = Animator.StringToHash(nameof(onAttack));
    }
}
