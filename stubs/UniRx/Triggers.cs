// Stands in for UniRx's triggers, AddTo(Component) and Button.OnClickAsObservable. The extension
// methods add a small trigger component to the object (ObservableMessageTrigger, or
// ObservablePointerTrigger for pointer events); the Unity stand-in sends it the messages (Update,
// LateUpdate, OnEnable, OnTriggerEnter/Exit, OnDestroy) or the pointer events, and it passes them on to
// subscribers (no replay). When the object is destroyed it disposes what was AddTo-ed to it
// (never-awoken objects get no OnDestroy, as in Unity). ObservableStateMachineTrigger is a
// StateMachineBehaviour that the Animator stand-in calls on state enter and exit.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UniRx
{
    public static class UnityComponentExtensions
    {
        /// <summary>Disposes when the component's GameObject is destroyed; at once if it already is.</summary>
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            if (component == null)
            {
                disposable.Dispose();
                return disposable;
            }
            Triggers.ObservableTriggerExtensions.Trigger<Triggers.ObservableMessageTrigger>(component.gameObject).disposables.Add(disposable);
            return disposable;
        }

        public static IObservable<Unit> OnClickAsObservable(this Button button) =>
            Observable.Create<Unit>(observer =>
            {
                UnityAction handler = () => observer.OnNext(Unit.Default);
                button.onClick.AddListener(handler);
                return Disposable.Create(() => button.onClick.RemoveListener(handler));
            });
    }
}

namespace UniRx.Triggers
{
    internal sealed class ObservableMessageTrigger : MonoBehaviour
    {
        internal readonly Subject<Unit> update = new Subject<Unit>(), lateUpdate = new Subject<Unit>(), enable = new Subject<Unit>();
        internal readonly Subject<Collider> triggerEnter = new Subject<Collider>(), triggerExit = new Subject<Collider>();
        internal readonly CompositeDisposable disposables = new CompositeDisposable();

        void Update() => update.OnNext(Unit.Default);
        void LateUpdate() => lateUpdate.OnNext(Unit.Default);
        void OnEnable() => enable.OnNext(Unit.Default);
        void OnTriggerEnter(Collider other) => triggerEnter.OnNext(other);
        void OnTriggerExit(Collider other) => triggerExit.OnNext(other);
        void OnDestroy() => disposables.Dispose();
    }

    /// <summary>Apart, so that only objects observed for pointer events take them (events stop at the first handler).</summary>
    internal sealed class ObservablePointerTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler
    {
        internal readonly Subject<PointerEventData> pointerDown = new Subject<PointerEventData>(),
            pointerUp = new Subject<PointerEventData>(), beginDrag = new Subject<PointerEventData>();

        public void OnPointerDown(PointerEventData eventData) => pointerDown.OnNext(eventData);
        public void OnPointerUp(PointerEventData eventData) => pointerUp.OnNext(eventData);
        public void OnBeginDrag(PointerEventData eventData) => beginDrag.OnNext(eventData);
    }

    public static class ObservableTriggerExtensions
    {
        internal static T Trigger<T>(GameObject gameObject) where T : Component
        {
            var trigger = gameObject.GetComponent<T>();
            return trigger != null ? trigger : gameObject.AddComponent<T>();
        }

        public static IObservable<Unit> UpdateAsObservable(this Component component) => Trigger<ObservableMessageTrigger>(component.gameObject).update;

        public static IObservable<Unit> LateUpdateAsObservable(this Component component) => Trigger<ObservableMessageTrigger>(component.gameObject).lateUpdate;

        public static IObservable<Unit> OnEnableAsObservable(this Component component) => Trigger<ObservableMessageTrigger>(component.gameObject).enable;

        public static IObservable<Collider> OnTriggerEnterAsObservable(this Component component) => component.gameObject.OnTriggerEnterAsObservable();

        public static IObservable<Collider> OnTriggerEnterAsObservable(this GameObject gameObject) => Trigger<ObservableMessageTrigger>(gameObject).triggerEnter;

        public static IObservable<Collider> OnTriggerExitAsObservable(this Component component) => Trigger<ObservableMessageTrigger>(component.gameObject).triggerExit;

        public static IObservable<PointerEventData> OnPointerDownAsObservable(this UIBehaviour component) => Trigger<ObservablePointerTrigger>(component.gameObject).pointerDown;

        public static IObservable<PointerEventData> OnPointerUpAsObservable(this UIBehaviour component) => Trigger<ObservablePointerTrigger>(component.gameObject).pointerUp;

        public static IObservable<PointerEventData> OnBeginDragAsObservable(this UIBehaviour component) => Trigger<ObservablePointerTrigger>(component.gameObject).beginDrag;
    }

    public class ObservableStateMachineTrigger : StateMachineBehaviour
    {
        readonly Subject<OnStateInfo> enter = new Subject<OnStateInfo>(), exit = new Subject<OnStateInfo>();

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) => enter.OnNext(new OnStateInfo(stateInfo));

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) => exit.OnNext(new OnStateInfo(stateInfo));

        public IObservable<OnStateInfo> OnStateEnterAsObservable() => enter;

        public IObservable<OnStateInfo> OnStateExitAsObservable() => exit;

        public class OnStateInfo
        {
            internal OnStateInfo(AnimatorStateInfo stateInfo)
            {
                StateInfo = stateInfo;
            }

            public AnimatorStateInfo StateInfo { get; }
        }
    }
}
