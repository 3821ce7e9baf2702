// Stand-in for the DryIoc container: registers services by type and optional key, builds them through constructors, delegates or factory methods, keeps singletons, and applies decorators on resolve.
using System.Reflection;

namespace DryIoc
{
    public interface IResolver
    {
        object Resolve(Type serviceType, object serviceKey = null);

        /// <summary>
        /// Every registration of the service, keyed and unkeyed, in registration order, built at once.
        /// </summary>
        IEnumerable<object> ResolveMany(Type serviceType);
    }

    public interface IResolverContext : IResolver
    {
    }

    public interface IContainer : IResolverContext, IDisposable
    {
        void Register(Type serviceType, Type implementationType, Reuse reuse = null, Made made = null, Setup setup = null,
            IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null);
        void RegisterMany(Type[] serviceTypes, Type implementationType, Reuse reuse = null);
        void RegisterDelegate(Type serviceType, Func<IResolverContext, object> factoryDelegate, Reuse reuse = null, object serviceKey = null);
        void RegisterInstance(Type serviceType, object instance, object serviceKey = null);
        bool IsRegistered(Type serviceType, object serviceKey = null);
    }

    /// <summary>
    /// What a registration does when its service already has unkeyed registrations. A keyed registration
    /// always replaces the one with the same key.
    /// </summary>
    public enum IfAlreadyRegistered
    {
        /// <summary>The default: the registration is added beside the others; Resolve returns the last one.</summary>
        AppendNotKeyed,
        /// <summary>Added only when no unkeyed registration of the service has the same implementation type.</summary>
        AppendNewImplementation
    }

    /// <summary>
    /// Scoped reuse keeps one instance per container like Singleton: the callers never open a scope.
    /// </summary>
    public sealed class Reuse
    {
        /// <summary>
        /// DryIoc throws when a scoped service is resolved with no scope open; this stub never
        /// does, because it treats Scoped like Singleton.
        /// </summary>
        public static readonly Reuse Transient = new(), Singleton = new(), Scoped = new();

        private Reuse()
        {
        }
    }

    public sealed class Rules
    {
        /// <summary>
        /// DryIoc's default rules do not track disposable transients, while this stub's default
        /// tracks them and also throws when one is registered.
        /// </summary>
        public static readonly Rules Default = new(true, true);

        private Rules(bool trackingDisposableTransients, bool throwOnRegisteringDisposableTransient)
        {
            TrackingDisposableTransients = trackingDisposableTransients;
            ThrowOnRegisteringDisposableTransient = throwOnRegisteringDisposableTransient;
        }

        /// <summary>Transients the container builds that are IDisposable are disposed with the container.</summary>
        internal bool TrackingDisposableTransients { get; }
        /// <summary>Registering an IDisposable implementation with transient reuse throws.</summary>
        internal bool ThrowOnRegisteringDisposableTransient { get; }

        public Rules WithoutTrackingDisposableTransients() => new(false, ThrowOnRegisteringDisposableTransient);

        public Rules WithoutThrowOnRegisteringDisposableTransient() => new(TrackingDisposableTransients, false);
    }

    /// <summary>
    /// The service being resolved, handed to factory-method selectors, parameter values and decorator conditions.
    /// </summary>
    public sealed class Request
    {
        internal Request(Type serviceType, object serviceKey, IContainer container)
        {
            ServiceType = serviceType;
            ServiceKey = serviceKey;
            Container = container;
        }

        public Type ServiceType { get; }
        internal object ServiceKey { get; }
        public IContainer Container { get; }
    }

    /// <summary>
    /// Builds the service with a static factory method chosen per request instead of a constructor.
    /// </summary>
    public sealed class Made
    {
        internal Func<Request, MethodInfo> FactoryMethod { get; private init; }
        internal Parameters Parameters { get; private init; }

        public static Made Of(Func<Request, MethodInfo> factoryMethod, Parameters parameters = null) =>
            new() { FactoryMethod = factoryMethod, Parameters = parameters ?? Parameters.Of };
    }

    /// <summary>
    /// Values for factory-method or constructor parameters, chosen by parameter type.
    /// </summary>
    public sealed class Parameters
    {
        private readonly (System.Type Type, Func<Request, object> Value)[] values;

        private Parameters((System.Type, Func<Request, object>)[] values) => this.values = values;

        public static Parameters Of => new([]);

        public Parameters Type<T>(Func<Request, T> getValue) =>
            new([.. values, (typeof(T), request => getValue(request))]);

        internal bool TryGetValue(System.Type parameterType, Request request, out object value)
        {
            foreach (var (type, getValue) in values)
            {
                if (type == parameterType)
                {
                    value = getValue(request);
                    return true;
                }
            }
            value = null;
            return false;
        }
    }

    public sealed class Setup
    {
        internal Func<Request, bool> Condition { get; private init; }

        /// <summary>
        /// The registration decorates the services whose request meets the condition; registered for object,
        /// it may decorate any service.
        /// </summary>
        public static Setup DecoratorWith(Func<Request, bool> condition) => new() { Condition = condition };
    }

    public sealed class Container : IContainer
    {
        private sealed class Registration
        {
            public Type ImplementationType;
            public Func<Request, object> Create;
            public Reuse Reuse;
            public bool HasInstance;
            public object Instance;
        }

        private readonly Dictionary<Type, List<(object Key, Registration Registration)>> services = new();
        private readonly List<(Type ServiceType, Made Made, Setup Setup)> decorators = new();
        private readonly List<IDisposable> disposables = new();
        private readonly object sync = new();
        private readonly Rules rules;

        public Container(Rules rules = null)
        {
            this.rules = rules ?? Rules.Default;
        }

        public void Register(Type serviceType, Type implementationType, Reuse reuse = null, Made made = null, Setup setup = null,
            IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null)
        {
            if (setup != null)
            {
                lock (sync)
                    decorators.Add((serviceType, made ?? throw new ArgumentException("A decorator needs a factory method.", nameof(made)), setup));
                return;
            }
            Add(serviceType, serviceKey, ifAlreadyRegistered, NewRegistration(implementationType, reuse, made));
        }

        public void RegisterMany(Type[] serviceTypes, Type implementationType, Reuse reuse = null)
        {
            // One registration under every service type, so a singleton is shared by all of them.
            var registration = NewRegistration(implementationType, reuse, null);
            foreach (var serviceType in serviceTypes)
                Add(serviceType, null, null, registration);
        }

        public void RegisterDelegate(Type serviceType, Func<IResolverContext, object> factoryDelegate, Reuse reuse = null, object serviceKey = null)
        {
            Add(serviceType, serviceKey, null, new Registration { Create = _ => factoryDelegate(this), Reuse = reuse ?? Reuse.Transient });
        }

        public void RegisterInstance(Type serviceType, object instance, object serviceKey = null)
        {
            Add(serviceType, serviceKey, null, new Registration { Reuse = Reuse.Singleton, HasInstance = true, Instance = instance });
        }

        public bool IsRegistered(Type serviceType, object serviceKey = null) => Find(serviceType, serviceKey) != null;

        public object Resolve(Type serviceType, object serviceKey = null)
        {
            var registration = Find(serviceType, serviceKey);
            if (registration == null)
            {
                // The container answers for itself unless something else was registered in its place.
                if (serviceKey == null && (serviceType == typeof(IContainer) || serviceType == typeof(IResolverContext) || serviceType == typeof(IResolver)))
                    return this;
                throw new InvalidOperationException($"Unable to resolve {serviceType.FullName}" +
                    (serviceKey == null ? ": it is not registered." : $" with service key '{serviceKey}': it is not registered."));
            }
            var request = new Request(serviceType, serviceKey, this);
            return Decorate(request, Get(registration, request));
        }

        public IEnumerable<object> ResolveMany(Type serviceType)
        {
            List<(object Key, Registration Registration)> entries;
            lock (sync)
                entries = services.TryGetValue(serviceType, out var list) ? [.. list] : [];
            // DryIoc's ResolveMany is lazy by default, whereas this stub builds every item before
            // returning. The entries are copied under the lock, so registrations made during the
            // build are not included.
            return entries.Select(e =>
            {
                var request = new Request(serviceType, e.Key, this);
                return Decorate(request, Get(e.Registration, request));
            }).ToArray();
        }

        /// <summary>
        /// Disposes the singletons and the tracked transients the container built; registered instances stay
        /// with their owners.
        /// </summary>
        public void Dispose()
        {
            IDisposable[] toDispose;
            lock (sync)
            {
                toDispose = [.. disposables];
                disposables.Clear();
            }
            foreach (var disposable in toDispose.Reverse())
                disposable.Dispose();
        }

        private Registration NewRegistration(Type implementationType, Reuse reuse, Made made)
        {
            reuse ??= Reuse.Transient;
            if (reuse == Reuse.Transient && rules.ThrowOnRegisteringDisposableTransient && typeof(IDisposable).IsAssignableFrom(implementationType))
                throw new InvalidOperationException($"Registering the disposable transient {implementationType.FullName} is not allowed by the container rules.");
            return new Registration
            {
                ImplementationType = implementationType,
                Reuse = reuse,
                Create = made != null ? request => Invoke(made, request, null) : request => Construct(implementationType)
            };
        }

        private void Add(Type serviceType, object serviceKey, IfAlreadyRegistered? ifAlreadyRegistered, Registration registration)
        {
            lock (sync)
            {
                if (!services.TryGetValue(serviceType, out var list))
                    services[serviceType] = list = new();
                // Here a repeated service key replaces the earlier registration, whereas DryIoc
                // under its default AppendNotKeyed throws for a duplicate key.
                if (serviceKey != null)
                    list.RemoveAll(e => Equals(e.Key, serviceKey));
                else if (ifAlreadyRegistered == IfAlreadyRegistered.AppendNewImplementation &&
                    list.Any(e => e.Key == null && e.Registration.ImplementationType == registration.ImplementationType))
                    return;
                list.Add((serviceKey, registration));
            }
        }

        /// <summary>
        /// The registration under the key, or for no key the last unkeyed one.
        /// </summary>
        private Registration Find(Type serviceType, object serviceKey)
        {
            lock (sync)
                return services.TryGetValue(serviceType, out var list)
                    ? list.LastOrDefault(e => Equals(e.Key, serviceKey)).Registration
                    : null;
        }

        private object Get(Registration registration, Request request)
        {
            if (registration.Reuse == Reuse.Transient)
            {
                var instance = registration.Create(request);
                if (rules.TrackingDisposableTransients && instance is IDisposable disposable)
                    lock (sync)
                        disposables.Add(disposable);
                return instance;
            }
            lock (sync)
            {
                if (!registration.HasInstance)
                {
                    registration.Instance = registration.Create(request);
                    registration.HasInstance = true;
                    if (registration.Instance is IDisposable disposable)
                        disposables.Add(disposable);
                }
                return registration.Instance;
            }
        }

        private object Decorate(Request request, object instance)
        {
            (Type ServiceType, Made Made, Setup Setup)[] current;
            lock (sync)
                current = [.. decorators];
            foreach (var decorator in current)
            {
                if ((decorator.ServiceType == request.ServiceType || decorator.ServiceType == typeof(object)) &&
                    (decorator.Setup.Condition == null || decorator.Setup.Condition(request)))
                    instance = Invoke(decorator.Made, request, instance);
            }
            return instance;
        }

        /// <summary>
        /// Calls the static factory method; a decorator's parameter of the service's type gets the decorated
        /// instance, the others come from the Made parameters or the container.
        /// </summary>
        private object Invoke(Made made, Request request, object decorated)
        {
            var method = made.FactoryMethod(request);
            var args = method.GetParameters().Select(p =>
                made.Parameters.TryGetValue(p.ParameterType, request, out var value) ? value
                : decorated != null && p.ParameterType == request.ServiceType ? decorated
                : Resolve(p.ParameterType)).ToArray();
            return method.Invoke(null, args);
        }

        /// <summary>
        /// Uses the public constructor with the most parameters that the container can all supply (registered,
        /// the container itself, or optional).
        /// </summary>
        private object Construct(Type implementationType)
        {
            // By default DryIoc throws for an implementation with more than one public
            // constructor. This stub instead tries the constructors in order of their parameter
            // count. For example, with constructors (A, B) and (A), where only A is registered and
            // B has no default value, it picks (A).
            foreach (var ctor in implementationType.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = ctor.GetParameters();
                if (parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                    return ctor.Invoke(parameters.Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue).ToArray());
            }
            throw new InvalidOperationException($"Unable to construct {implementationType.FullName}: no public constructor has only parameters the container can resolve.");
        }

        private bool CanResolve(Type type) =>
            IsRegistered(type) || type == typeof(IContainer) || type == typeof(IResolverContext) || type == typeof(IResolver);
    }

    public static class Registrator
    {
        public static void Register(this IContainer container, Type serviceAndImplementationType, Reuse reuse = null) =>
            container.Register(serviceAndImplementationType, serviceAndImplementationType, reuse);

        public static void Register<TService>(this IContainer container, Reuse reuse = null, Made made = null, Setup setup = null) =>
            container.Register(typeof(TService), typeof(TService), reuse, made, setup);

        public static void Register<TService, TImplementation>(this IContainer container, Reuse reuse = null) where TImplementation : TService =>
            container.Register(typeof(TService), typeof(TImplementation), reuse);

        public static void RegisterDelegate<TService>(this IContainer container, Func<TService> factory, Reuse reuse = null) =>
            container.RegisterDelegate(typeof(TService), _ => factory(), reuse);

        public static void RegisterInstance<TService>(this IContainer container, TService instance, object serviceKey = null) =>
            container.RegisterInstance(typeof(TService), instance, serviceKey);

        public static void RegisterInstanceMany(this IContainer container, Type[] serviceTypes, object instance)
        {
            foreach (var serviceType in serviceTypes)
                container.RegisterInstance(serviceType, instance);
        }

        public static bool IsRegistered<TService>(this IContainer container, object serviceKey = null) =>
            container.IsRegistered(typeof(TService), serviceKey);
    }

    public static class Resolver
    {
        public static TService Resolve<TService>(this IResolver resolver, object serviceKey = null) =>
            (TService)resolver.Resolve(typeof(TService), serviceKey);

        public static IEnumerable<TService> ResolveMany<TService>(this IResolver resolver) =>
            resolver.ResolveMany(typeof(TService)).Cast<TService>().ToArray();
    }
}
