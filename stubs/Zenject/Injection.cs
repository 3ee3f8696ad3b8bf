// Stands in for Zenject's injection attributes and small types: [Inject] / [InjectOptional], IInitializable,
// InjectContext (what is being injected, where), Zenject.Lazy<T> (resolves on first .Value) and ZenjectException.
// The DiContainer beside this file reads them by reflection.
using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Stubs.TestTools")]

namespace Zenject
{
    /// <summary>Marks a field, method, constructor or parameter for injection; Id picks a binding made WithId.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute
    {
        public object Id { get; set; }
    }

    /// <summary>Like [Inject], but leaves the member null when nothing is bound.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public class InjectOptionalAttribute : InjectAttribute
    {
    }

    /// <summary>Called once by the container after its bindings are installed and its objects injected.</summary>
    public interface IInitializable
    {
        void Initialize();
    }

    /// <summary>One request for a value: the contract, its id, and the object it is injected into.</summary>
    public class InjectContext
    {
        public DiContainer Container;
        public Type MemberType;
        public object Identifier;
        public bool Optional;
        public object ObjectInstance;
        public Type ObjectType;
        public string MemberName;

        internal InjectContext With(Type memberType)
        {
            var copy = (InjectContext)MemberwiseClone();
            copy.MemberType = memberType;
            return copy;
        }
    }

    /// <summary>Resolves its value from the container on the first read of Value.</summary>
    public class Lazy<T>
    {
        readonly InjectContext context;
        T value;
        bool resolved;

        internal Lazy(InjectContext context)
        {
            this.context = context;
        }

        public T Value
        {
            get
            {
                if (!resolved)
                {
                    value = (T)context.Container.Resolve(context);
                    resolved = true;
                }
                return value;
            }
        }
    }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message)
        {
        }
    }
}

namespace Framework.ZenjectSignals
{
    /// <summary>Only so the namespace is seen from another assembly; nothing in it is used.</summary>
    internal static class Namespace
    {
    }
}
