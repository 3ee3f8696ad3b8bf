// Stands in for Zenject's DiContainer and its fluent binders: a small reflection container that does the real
// work. A binding maps contract types (+ optional id) to a way of making the value (new with constructor
// injection, an instance, a method, another binding, a resource, a component of the scene, a new prefab) and a
// scope (transient unless AsSingle/AsCached). Lookups fall back to the parent container. Objects the container
// makes get [Inject] fields, then [Inject] methods. NonLazy bindings and those with an IInitializable contract
// are created by CreateNonLazy; Initialize calls IInitializable.Initialize once; Dispose disposes the child
// containers, then the IDisposable instances this container made.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class DiContainer
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        readonly List<Binding> bindings = new List<Binding>();
        readonly List<DiContainer> children = new List<DiContainer>();
        bool initialized, disposed;

        /// <summary>Parent of the objects that InstantiatePrefab makes with no parent (the project context's transform).</summary>
        internal Transform DefaultParent;
        /// <summary>The scene whose hierarchy FromComponentInHierarchy searches (a scene context's).</summary>
        internal Scene? Scene;

        internal DiContainer ParentContainer { get; }

        public DiContainer(DiContainer parent = null)
        {
            ParentContainer = parent;
            parent?.children.Add(this);
            Bind<DiContainer>().FromInstance(this);
        }

        public DiContainer CreateSubContainer() => new DiContainer(this);

        public Binding Bind<TContract>() => Bind(typeof(TContract));

        public Binding Bind(params Type[] contracts)
        {
            var binding = new Binding(this, contracts);
            bindings.Add(binding);
            return binding;
        }

        public Binding BindInterfacesAndSelfTo<T>() => Bind(typeof(T).GetInterfaces().Prepend(typeof(T)).ToArray()).To<T>();

        /// <summary>Makes the signal injectable: one instance per declaring container.</summary>
        public Binding DeclareSignal<TSignal>() => Bind<TSignal>().AsSingle();

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type type) => Resolve(new InjectContext { Container = this, MemberType = type });

        internal object Resolve(InjectContext context)
        {
            var type = context.MemberType;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Lazy<>))
                return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null,
                    new object[] { context.With(type.GetGenericArguments()[0]) }, null);
            var binding = Find(type, context.Identifier);
            if (binding != null)
                return binding.GetInstance(context);
            if (context.Optional)
                return null;
            throw new ZenjectException($"Unable to resolve '{type}'" + (context.Identifier != null ? $" with id '{context.Identifier}'" : "")
                + (context.ObjectType != null ? $" while injecting {context.ObjectType}.{context.MemberName}" : ""));
        }

        Binding Find(Type type, object id)
        {
            for (var container = this; container != null; container = container.ParentContainer)
            {
                var binding = container.bindings.FirstOrDefault(b => b.Contracts.Contains(type) && Equals(b.Id, id));
                if (binding != null)
                    return binding;
            }
            return null;
        }

        /// <summary>Creates T with constructor injection, then injects its fields and methods.</summary>
        public T Instantiate<T>() => (T)Instantiate(typeof(T), null);

        internal object Instantiate(Type type, object[] arguments)
        {
            var args = new List<object>(arguments ?? new object[0]);
            var constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var constructor = constructors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute)))
                ?? constructors.Where(c => c.IsPublic)
                    .OrderByDescending(c => c.GetParameters().All(p => CanResolve(p, args)))
                    .ThenByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null)
                throw new ZenjectException($"{type} has no public constructor to inject");
            var values = constructor.GetParameters().Select(p => ResolveMember(type, null, p.ParameterType, p.Name,
                p.GetCustomAttribute<InjectAttribute>(), args, p.HasDefaultValue ? p.DefaultValue : Missing.Value)).ToArray();
            var instance = Call(() => constructor.Invoke(values));
            InjectInto(instance, args);
            return instance;
        }

        bool CanResolve(ParameterInfo p, List<object> args) => p.HasDefaultValue || args.Any(p.ParameterType.IsInstanceOfType)
            || Find(p.ParameterType, p.GetCustomAttribute<InjectAttribute>()?.Id) != null
            || p.ParameterType.IsGenericType && p.ParameterType.GetGenericTypeDefinition() == typeof(Lazy<>);

        /// <summary>Fills the [Inject] fields of an existing object (base classes first), then calls its [Inject] methods.</summary>
        public void Inject(object injectable) => InjectInto(injectable, new List<object>());

        void InjectInto(object instance, List<object> args)
        {
            // In Unity a component's serialized data is there before it is injected.
            if (instance is Object unityObject)
                SerializedFields.Fill(unityObject);
            var types = new List<Type>();
            for (var t = instance.GetType(); t != null && t != typeof(object); t = t.BaseType)
                types.Insert(0, t);
            foreach (var field in types.SelectMany(t => t.GetFields(Members)))
            {
                var attribute = field.GetCustomAttribute<InjectAttribute>();
                if (attribute != null)
                    field.SetValue(instance, ResolveMember(instance.GetType(), instance, field.FieldType, field.Name, attribute, args, Missing.Value));
            }
            foreach (var method in types.SelectMany(t => t.GetMethods(Members)).Where(m => m.IsDefined(typeof(InjectAttribute))))
            {
                var values = method.GetParameters().Select(p => ResolveMember(instance.GetType(), instance, p.ParameterType, p.Name,
                    p.GetCustomAttribute<InjectAttribute>(), args, p.HasDefaultValue ? p.DefaultValue : Missing.Value)).ToArray();
                Call(() => method.Invoke(instance, values));
            }
        }

        object ResolveMember(Type objectType, object instance, Type memberType, string name, InjectAttribute attribute, List<object> args, object defaultValue)
        {
            var arg = args.FirstOrDefault(memberType.IsInstanceOfType);
            if (arg != null)
            {
                args.Remove(arg);
                return arg;
            }
            var hasDefault = defaultValue != Missing.Value;
            var context = new InjectContext
            {
                Container = this, MemberType = memberType, Identifier = attribute?.Id, ObjectInstance = instance,
                ObjectType = objectType, MemberName = name, Optional = attribute is InjectOptionalAttribute || hasDefault,
            };
            var value = Resolve(context);
            return value == null && hasDefault ? defaultValue : value;
        }

        static object Call(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>Clones the prefab (under DefaultParent when no parent is given), injects the clone's MonoBehaviours
        /// before they awake, then activates it as the prefab was.</summary>
        public GameObject InstantiatePrefab(Object prefab, Vector3 position, Quaternion rotation, Transform parent)
        {
            var original = prefab as GameObject ?? ((Component)prefab).gameObject;
            var active = original.activeSelf;
            original.SetActive(false);
            GameObject clone;
            try
            {
                clone = Object.Instantiate(original, parent != null ? parent : DefaultParent, false);
            }
            finally
            {
                original.SetActive(active);
            }
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            InjectGameObject(clone);
            clone.SetActive(active);
            return clone;
        }

        internal void InjectGameObject(GameObject gameObject)
        {
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
                Inject(behaviour);
        }

        /// <summary>A component of the type in the nearest context scene's hierarchy (inactive too), else any live one.</summary>
        internal object FindInHierarchy(Type type, InjectContext context)
        {
            var container = this;
            while (container != null && container.Scene == null)
                container = container.ParentContainer;
            var found = (container == null ? null : SceneContext.Roots(container.Scene.Value)
                    .SelectMany(g => g.GetComponentsInChildren<Component>(true)).FirstOrDefault(type.IsInstanceOfType))
                ?? Object.FindObjectOfType(type);
            if (found == null && !context.Optional)
                throw new ZenjectException($"No {type} in the scene hierarchy" + (context.ObjectType != null ? $" for {context.ObjectType}.{context.MemberName}" : ""));
            return found;
        }

        /// <summary>Creates the NonLazy bindings and those with an IInitializable contract.</summary>
        internal void CreateNonLazy()
        {
            foreach (var binding in bindings.ToList().Where(b => b.IsNonLazy || b.Contracts.Contains(typeof(IInitializable))))
                binding.GetInstance(new InjectContext { Container = this, MemberType = binding.Contracts[0], Identifier = binding.Id });
        }

        /// <summary>Calls Initialize on every IInitializable bound here; the first call only.</summary>
        internal void Initialize()
        {
            if (initialized)
                return;
            initialized = true;
            var done = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach (var binding in bindings.ToList().Where(b => b.Contracts.Contains(typeof(IInitializable))))
            {
                var instance = binding.GetInstance(new InjectContext { Container = this, MemberType = typeof(IInitializable), Identifier = binding.Id });
                if (done.Add(instance))
                    ((IInitializable)instance).Initialize();
            }
        }

        /// <summary>Disposes the child containers, then the IDisposable instances made here; once.</summary>
        internal void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            foreach (var child in children.ToList())
                child.Dispose();
            ParentContainer?.children.Remove(this);
            foreach (var instance in bindings.Where(b => b.Contracts.Contains(typeof(IDisposable))).SelectMany(b => b.Made).Distinct().ToList())
                ((IDisposable)instance).Dispose();
        }
    }

    /// <summary>The one binder of every chain: each method sets a part of the binding and returns it.</summary>
    public class Binding
    {
        enum Scope { Transient, Single, Cached }

        readonly DiContainer container;
        Type concrete;
        Func<InjectContext, object> provider;
        Scope scope;
        object[] arguments;
        object instance;
        bool made;

        internal readonly Type[] Contracts;
        internal object Id;
        internal bool IsNonLazy;
        internal IEnumerable<object> Made => made && instance != null ? new[] { instance } : new object[0];

        internal Binding(DiContainer container, Type[] contracts)
        {
            this.container = container;
            Contracts = contracts;
            concrete = contracts[0];
        }

        public Binding To<TConcrete>()
        {
            concrete = typeof(TConcrete);
            return this;
        }

        public Binding WithId(object id)
        {
            Id = id;
            return this;
        }

        public Binding FromNew()
        {
            provider = null;
            return this;
        }

        public Binding FromInstance(object value) => From(_ => value);

        public Binding FromMethod<T>(Func<InjectContext, T> method) => From(context => method(context));

        /// <summary>Re-exposes the concrete type's own binding (looked up from this binding's container).</summary>
        public Binding FromResolve() => From(_ => container.Resolve(concrete));

        public Binding FromResource(string path) => From(_ => Resources.Load(path, concrete));

        public Binding FromComponentInHierarchy() => From(context => container.FindInHierarchy(concrete, context));

        /// <summary>Instantiates the prefab (injected) and takes the concrete component from the clone.</summary>
        public Binding FromComponentInNewPrefab(Object prefab) => From(_ => container
            .InstantiatePrefab(prefab, Vector3.zero, Quaternion.identity, null)
            .GetComponentsInChildren<Component>(true).FirstOrDefault(concrete.IsInstanceOfType));

        /// <summary>Constructor (or field) arguments, matched by type before the container is asked.</summary>
        public Binding WithArguments(params object[] args)
        {
            arguments = args;
            return this;
        }

        public Binding AsSingle() => As(Scope.Single);

        /// <summary>The id only names the singleton; the binding's own instance is shared all the same.</summary>
        public Binding AsSingle(object concreteId) => As(Scope.Single);

        public Binding AsCached() => As(Scope.Cached);

        public Binding AsTransient() => As(Scope.Transient);

        public Binding NonLazy()
        {
            IsNonLazy = true;
            return this;
        }

        Binding From(Func<InjectContext, object> make)
        {
            provider = make;
            return this;
        }

        Binding As(Scope value)
        {
            scope = value;
            return this;
        }

        internal object GetInstance(InjectContext context)
        {
            if (made)
                return instance;
            var value = provider != null ? provider(context) : container.Instantiate(concrete, arguments);
            if (scope != Scope.Transient)
            {
                instance = value;
                made = true;
            }
            return value;
        }
    }
}
