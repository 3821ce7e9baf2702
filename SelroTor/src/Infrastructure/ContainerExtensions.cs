/*
 * Scans the assembly of each module type and registers its attributed types in the DryIoc
 * container. Each assembly gets three passes: services, then commands, then views. The module is
 * then created and its Loaded is called. Views that are FrameworkElements get a decorator that
 * sets their DataContext to a resolved view model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using QualeNia.Commands;
using QualeNia.Extensions;
using DryIoc;
using System.Windows;
using System.Windows.Input;
using QualeNia.Interfaces;

namespace SelroTor.Infrastructure;

public static class RegisterExt
{
    public static void RegisterModules(this IContainer container, params Type[] modules)
    {
        foreach(var mod in modules)
        {
            // Types that do not implement IXvisualModule are skipped silently, not reported.
            if (! typeof(IXvisualModule).IsAssignableFrom(mod))
                continue;
            // Every type in the module's assembly is scanned, not only the module's own namespace.
            var modTypes = System.Reflection.Assembly.GetAssembly(mod).GetTypes();
            foreach (var type in modTypes)
            {
                var serviceAttr = type.GetCustomAttribute<RegisterAsServiceAttribute>();
                if (serviceAttr != null)
                {
                    RegisterService(container, type, serviceAttr);
                }
            }
            // Commands are registered after all services of the assembly, because a shortcut makes
            // RegisterCommand resolve ICommandCenter right away.
            foreach (var type in modTypes)
            {
                var cmdAttr = type.GetCustomAttribute<RegisterAsCommandAttribute>();
                if (cmdAttr != null)
                {
                    RegisterCommand(container, type, cmdAttr);
                }
            }
            foreach (var type in modTypes)
            {
                var viewAttr = type.GetCustomAttribute<RegisterAsViewAttribute>();
                if (viewAttr != null)
                {
                    RegisterView(container, type, viewAttr);
                }
            }

            // The module needs a public parameterless constructor, and Loaded runs only after all
            // of its assembly's types are registered.
            var moduleInstance = Activator.CreateInstance(mod) as IXvisualModule;
            moduleInstance.Loaded(container);
        }
    }

    private static void RegisterService(this IContainer container, Type type, RegisterAsServiceAttribute attr)
    {
        // The concrete type is always a service key, plus any interfaces from the attribute. A
        // singleton registered for several keys through RegisterMany shares one instance.
        List<Type> serviceTypes = new List<Type> { type };

        if (attr?.InterfaceTypes?.Any() == true)
        {
            serviceTypes.AddRange(attr.InterfaceTypes);
        }

        switch (attr.Lifetime)
        {
            case Lifetime.Transient:
                container.RegisterMany(serviceTypes.ToArray(), type, Reuse.Transient);
                break;
            case Lifetime.Singleton:
                container.RegisterMany(serviceTypes.ToArray(), type, Reuse.Singleton);
                break;
            // Lifetime.Scoped maps to DryIoc scoped reuse, so resolving it needs an open scope.
            case Lifetime.Scoped:
                container.RegisterMany(serviceTypes.ToArray(), type, Reuse.Scoped);
                break;
            default:
                // Any Lifetime value other than the three handled ones throws.
                throw new ArgumentOutOfRangeException();
        }
    }

    private static void RegisterCommand(this IContainer container, Type type, RegisterAsCommandAttribute attr)
    {
        //Change lifetime forced.
        var reuse = Reuse.Singleton;

        // The command type is a singleton whatever the attribute says, so the keyed
        // IXvisualCommand delegate always yields the same instance.
        container.Register(type, reuse);
        //Register command as delegate, because it implements IXvisualCommand Interface
        container.RegisterDelegate(typeof(IXvisualCommand), r => { return new Lazy<IXvisualCommand>(() => (IXvisualCommand)r.Resolve(type)).Value; }, reuse, serviceKey: attr.Key);

        // A shortcut text that converts to no KeyGesture registers no shortcut.
        if (attr.Shortcut != null)
        {
            var gesture = new KeyGestureConverter().ConvertFromString(attr.Shortcut) as System.Windows.Input.KeyGesture;
            if (gesture != null)
            {
                // ICommandCenter must already be resolvable here, at registration time, not later
                // at command use.
                container.Resolve<ICommandCenter>().RegisterShortcut(attr.Key, gesture);
            }
        }
    }

    private static void RegisterView(this IContainer container, Type type, RegisterAsViewAttribute attr)
    {
        if (typeof(FrameworkElement).IsAssignableFrom(type))
        {
            container.Register(type);
            // The decorator is registered for object but applies only when the requested service
            // type equals this view type. It calls DecorateView closed over that type, with the
            // container as context.
            container.Register<object>(made: Made.Of(rq => typeof(ViewDecoratorHelper).GetMethod("DecorateView").MakeGenericMethod(rq.ServiceType), parameters: Parameters.Of.Type<IResolverContext>(req => req.Container)), setup: Setup.DecoratorWith(req => req.ServiceType == type));
        }
        else
        {
            // Types that are not FrameworkElements are registered plainly and get no DataContext.
            container.Register(type);
        }
    }

    /// <summary>
    /// Register of mapping settings.
    /// </summary>
    /// <param name="container">Dependency injection container.</param>
    /// <param name="types">Types that will be tested to search for mapping settings.</param>
    private static void RegisterAutoMapperProfiles(this IContainer container, Type[] types)
    {
        // The query is lazy and runs once for the loop and again for Any.
        var profiles = types.Where(t =>
             typeof(AutoMapper.Profile).IsAssignableFrom(t) &&
             !t.IsAbstract &&
             !t.IsInterface);

        foreach (var profile in profiles)
        {
            // AppendNewImplementation lets several profiles be registered side by side under
            // AutoMapper.Profile.
            container.Register(typeof(AutoMapper.Profile), profile, Reuse.Singleton, ifAlreadyRegistered: IfAlreadyRegistered.AppendNewImplementation);
        }

        if (profiles.Any())
        {
            // All profiles in the container are resolved, including ones from earlier calls, and
            // the built configuration and its mapper are registered as instances.
            var resolvedProfiles = container.ResolveMany<AutoMapper.Profile>();
            var config = new AutoMapper.MapperConfiguration(cfg => cfg.AddProfiles(resolvedProfiles));
            container.RegisterInstance(config);
            container.RegisterInstance(config.CreateMapper());
        }
    }
    
}

// Helper class for decorating views
internal static class ViewDecoratorHelper
{
    /// <summary>
    /// The attribute is read from the view's runtime type. The view model is resolved on each
    /// decoration, so whether views share it depends on its own registration.
    /// </summary>
    public static T DecorateView<T>(T view, IResolverContext ctx) where T : FrameworkElement
    {
        var viewAttr = view.GetType().GetCustomAttribute<RegisterAsViewAttribute>();
        if (viewAttr?.ViewModelType != null)
        {
            view.DataContext = ctx.Resolve(viewAttr.ViewModelType);
        }
        return view;
    }
}
