/*
 * Plays an AudioGroup when any of a component's triggers fires and an optional condition holds.
 * Start calls Init on each trigger and subscribes to its OnActivated event. Update ticks each
 * trigger with the frame's delta time, and OnDestroy disposes them. A trigger fires by calling
 * InvokeTrigger. Conditions can be nested into And/Or trees and are checked only at the moment a
 * trigger fires.
 */
using System;
using System.Linq;
using Entities;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Util;

namespace AudioSystem.Environment
{
    [Serializable]
    public abstract class Condition
    {
        public abstract bool IsValid();
    }

    public class ZombieCondition : Condition
    {
        public bool hasZombieAlive;

        public override bool IsValid()
        {
            // Scans all loaded Zombie objects on every check. The result is true only when the
            // flag is set and at least one zombie is not dead, so a cleared flag makes it false
            // every time.
            bool zombieAlive = UnityEngine.Object.FindObjectsOfType<Zombie>().Any(zombie => !zombie.isDead);
            return hasZombieAlive && zombieAlive;
        }
    }

    public class RavenCondition : Condition
    {
        public bool hasRavenOnScene;

        public override bool IsValid()
        {
            // Uses Unity's object-to-bool conversion, so a missing or destroyed Raven counts as
            // absent.
            return hasRavenOnScene && UnityEngine.Object.FindObjectOfType<Raven>();
        }
    }

    public class AndCondition : Condition
    {
        public Condition a;
        public Condition b;

        public override bool IsValid()
        {
            // A missing child makes the And false, so an incomplete And never lets the sound play.
            if (a != null && b != null)
                return a.IsValid() && b.IsValid();
            else
                return false;
        }
    }

    public class OrCondition : Condition
    {
        public Condition a;
        public Condition b;

        public override bool IsValid()
        {
            // A missing child makes the Or true, so an incomplete Or never blocks the sound.
            if (a != null && b != null)
                return a.IsValid() || b.IsValid();
            else
                return true;
        }
    }


    public class EnvironmentSound : SerializedMonoBehaviour
    {
        public Trigger[] triggers;

        public Condition condition;
        public AudioGroup audioGroup;

        void Start()
        {
            foreach (var trigger in triggers)
            {
                if (trigger == null)
                    continue;

                // A trigger whose Init throws is logged and left unsubscribed, and the remaining
                // triggers are still set up; Update keeps ticking it anyway.
                try
                {
                    trigger.Init();
                    trigger.OnActivated += Trigger_OnActivated;
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

        void Trigger_OnActivated()
        {
            // With no condition assigned, every activation plays the group.
            if (condition == null || condition.IsValid())
            {
                audioGroup.Play();
            }
        }


        void Reset()
        {
            // Runs when the component is added or reset in the editor, replacing any triggers with
            // a single one.
            triggers = new Trigger[1];

            //use the existing collider as trigger if possible
            var collider = GetComponent<Collider>();
            if (collider != null)
            {
                triggers[0] = new ColliderTrigger
                {
                    collider = collider
                };
            }
            //when there are no colliders, add a TimeTrigger
            else
            {
                triggers[0] = new TimeTrigger();
            }
        }

        void Update()
        {
            if (triggers == null)
                return;

            foreach (var trigger in triggers)
            {
                if (trigger != null)
                    trigger.Update(Time.deltaTime);
            }
        }

        void OnDestroy()
        {
            foreach (var trigger in triggers)
            {
                if (trigger != null)
                    trigger.Dispose();
            }
        }
    }


    [Serializable]
    public abstract class Trigger
    {
        public event Action OnActivated;

        public virtual void Init()
        {
        }

        public virtual void Update(float deltaTime)
        {
        }

        public virtual void Dispose()
        {
        }

        public void InvokeTrigger()
        {
            // The event is null when nothing is subscribed; firing then does nothing.
            OnActivated?.Invoke();
        }
    }

    public class TimeTrigger : Trigger
    {
        [MinValue(0)] public float min;
        [MinValue(0)] public float max;

        [ReadOnly, ShowInInspector, DisableInEditorMode]
        float timer;

        public override void Init()
        {
            timer = GetNext();
        }

        public override void Update(float deltaTime)
        {
            // On reaching 0 the trigger fires once and draws a new delay, dropping any leftover
            // below 0. With min 2 and max 5, each wait lasts between 2 and 5 seconds.
            timer -= deltaTime;
            if (timer <= 0)
            {
                InvokeTrigger();
                timer = GetNext();
            }
        }

        public float GetNext()
        {
            // Float Range includes both ends.
            return UnityEngine.Random.Range(min, max);
        }
    }

    public class ColliderTrigger : Trigger
    {
        public enum Mode
        {
            Enter,
            Exit
        }

        /// <summary>
        /// The inspector checks this field through ValidateCollider, which the attribute names.
        /// </summary>
        [ValidateInput("ValidateCollider", "Campo collider precisa estar preenchido e precisa estar marcado como trigger")]
        public Collider collider;

        public Mode mode;

        CompositeDisposable disposable;

        public override void Init()
        {
            disposable = new CompositeDisposable();

            // Both enter and exit events are listened to and tagged with their mode;
            // OnColliderEvent passes on only the one matching mode.
            var onEnter = this.collider
                .OnTriggerEnterAsObservable()
                .Select(_ => Mode.Enter)
                ;

            var onExit = this.collider
                .OnTriggerExitAsObservable()
                .Select(_ => Mode.Exit)
                ;

            Observable.Merge(onEnter, onExit)
                .Subscribe(activatedMode => { OnColliderEvent(activatedMode); })
                .AddTo(disposable);
        }

        public override void Dispose()
        {
            // Null-conditional because Init may never have run, as when it threw in
            // EnvironmentSound.Start.
            disposable?.Dispose();
        }

        public void OnColliderEvent(Mode activatedMode)
        {
            if (mode == activatedMode)
            {
                InvokeTrigger();
            }
        }

        bool ValidateCollider(Collider col)
        {
            return col != null && col.isTrigger;
        }
    }
}
