// Stands for Unity's animation types: Animator, AnimatorStateInfo, StateMachineBehaviour, the legacy
// Animation, AnimationClip and AnimationCurve. Here nothing is drawn: an Animator keeps its parameters
// and the states the host adds with AddState; a state is entered (on the next Animator update) when its
// trigger is set or its bool turns true, runs its behaviours and goes back to the default state after
// its length. The legacy Animation has no clips; AnimationCurve interpolates its keys linearly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }

    public struct AnimatorStateInfo
    {
        internal int nameHash, tagHash;
        public int fullPathHash => nameHash;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool IsName(string name) => nameHash == Animator.StringToHash(name);
        public bool IsTag(string tag) => tagHash == Animator.StringToHash(tag);
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public int nameHash { get; internal set; }
        public AnimatorControllerParameterType type { get; internal set; }
    }

    public class Animator : Behaviour
    {
        sealed class State
        {
            public string name, tag;
            public float length;
            public int enterOn;
            public StateMachineBehaviour[] behaviours;
        }

        static readonly State idle = new State { name = "Default", tag = "", behaviours = new StateMachineBehaviour[0] };
        List<State> states = new List<State>();
        Dictionary<int, object> values = new Dictionary<int, object>();
        List<int> raised = new List<int>();
        HashSet<int> triggers = new HashSet<int>();
        State current = idle;
        float stateTime;

        public bool applyRootMotion { get; set; }

        /// <summary>A fixed 32-bit FNV-1a hash of the name.</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }

        /// <summary>
        /// Stand-in only: a state entered when the trigger or bool parameter <paramref name="enterOn"/> is set;
        /// it leaves after <paramref name="length"/> seconds, or (length &lt;= 0) when its bool turns false.
        /// </summary>
        public void AddState(string name, string tag, float length, string enterOn, params StateMachineBehaviour[] behaviours) =>
            states.Add(new State { name = name, tag = tag, length = length, enterOn = StringToHash(enterOn), behaviours = behaviours });

        public bool GetBool(int id) => values.TryGetValue(id, out var v) && v is bool b && b;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);

        public void SetBool(int id, bool value)
        {
            if (value && !GetBool(id)) raised.Add(id);
            values[id] = value;
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        public void SetTrigger(int id)
        {
            values[id] = true;
            triggers.Add(id);
            raised.Add(id);
        }

        public void ResetTrigger(string name) => values[StringToHash(name)] = false;
        public void ResetTrigger(int id) => values[id] = false;
        public void SetFloat(int id, float value) => values[id] = value;
        public float GetFloat(int id) => values.TryGetValue(id, out var v) && v is float f ? f : 0;
        public int GetInteger(int id) => values.TryGetValue(id, out var v) && v is int i ? i : 0;

        /// <summary>The parameters set so far, typed by their values.</summary>
        public AnimatorControllerParameter[] parameters => values.Select(p => new AnimatorControllerParameter
        {
            nameHash = p.Key,
            type = triggers.Contains(p.Key) ? AnimatorControllerParameterType.Trigger
                : p.Value is bool ? AnimatorControllerParameterType.Bool
                : p.Value is int ? AnimatorControllerParameterType.Int : AnimatorControllerParameterType.Float,
        }).ToArray();

        /// <summary>Enters the state of that name hash (the default state if none) at a point of its length.</summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            Switch(states.FirstOrDefault(s => StringToHash(s.name) == stateNameHash) ?? idle);
            stateTime = normalizedTime * current.length;
        }
        public void SetInteger(int id, int value) => values[id] = value;

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour => states.SelectMany(s => s.behaviours).OfType<T>().ToArray();

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo
        {
            nameHash = StringToHash(current.name),
            tagHash = StringToHash(current.tag),
            length = current.length,
            normalizedTime = current.length > 0 ? stateTime / current.length : 0,
        };

        void Switch(State next)
        {
            var info = GetCurrentAnimatorStateInfo(0);
            foreach (var b in current.behaviours) b.OnStateExit(this, info, 0);
            current = next;
            stateTime = 0;
            info = GetCurrentAnimatorStateInfo(0);
            foreach (var b in current.behaviours) b.OnStateEnter(this, info, 0);
        }

        void Update()
        {
            var ids = raised.ToArray();
            raised.Clear();
            foreach (int id in ids)
            {
                var state = states.FirstOrDefault(s => s.enterOn == id);
                if (state == null || !GetBool(id)) continue;
                if (triggers.Contains(id)) values[id] = false;
                Switch(state);
            }
            if (current != idle && current.length <= 0 && !GetBool(current.enterOn)) Switch(idle);
            stateTime += Time.deltaTime;
            var info = GetCurrentAnimatorStateInfo(0);
            foreach (var b in current.behaviours) b.OnStateUpdate(this, info, 0);
            if (current != idle && current.length > 0 && stateTime >= current.length) Switch(idle);
        }
    }

    public sealed class AnimationClip : Object
    {
    }

    public sealed class AnimationState
    {
        public string name { get; internal set; }
        public float length { get; internal set; }
    }

    /// <summary>The legacy animation component; it has no clips here, so Play finds nothing.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();

        public bool Play() => states.Count > 0;
        public bool Play(string animation) => states.Any(s => s.name == animation);
        public IEnumerator GetEnumerator() => states.GetEnumerator();
    }

    public class AnimationCurve
    {
        readonly List<(float time, float value)> keys = new List<(float, float)>();

        public int AddKey(float time, float value)
        {
            keys.Add((time, value));
            keys.Sort((a, b) => a.time.CompareTo(b.time));
            return keys.IndexOf((time, value));
        }

        public float Evaluate(float time)
        {
            if (keys.Count == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Count; i++)
                if (time <= keys[i].time)
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
            return keys[keys.Count - 1].value;
        }
    }
}
