// Stand-in for Microsoft.Xaml.Behaviors.Wpf: behaviors, triggers and actions, attached to an element through the Interaction.Behaviors and Interaction.Triggers collections.
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// What behaviors, triggers and actions share: attaching to one element of the associated type at a time,
    /// with hooks after attaching and before detaching.
    /// </summary>
    public abstract class Attachable : Animatable
    {
        private readonly Type associatedType;

        private protected Attachable(Type associatedType)
        {
            this.associatedType = associatedType;
        }

        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject)
                return;
            if (AssociatedObject != null)
                throw new InvalidOperationException($"{GetType().Name} is already attached to another object.");
            if (!associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"{GetType().Name} can only be attached to a {associatedType.Name}.");
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null)
                return;
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>
    /// The attached collections. Their values are Freezables held in dependency properties, so the items get
    /// the element as inheritance context and their bindings see its DataContext.
    /// </summary>
    public static class Interaction
    {
        // Registered under other names than the XAML properties, so XAML goes through GetBehaviors/GetTriggers,
        // which create the collection on first use.
        private static readonly DependencyProperty ShadowBehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));
        private static readonly DependencyProperty ShadowTriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj.GetValue(ShadowBehaviorsProperty) is not BehaviorCollection behaviors)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(ShadowBehaviorsProperty, behaviors);
                behaviors.Attach(obj);
            }
            return behaviors;
        }

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            if (obj.GetValue(ShadowTriggersProperty) is not TriggerCollection triggers)
            {
                triggers = new TriggerCollection();
                obj.SetValue(ShadowTriggersProperty, triggers);
                triggers.Attach(obj);
            }
            return triggers;
        }
    }

    /// <summary>
    /// Attaches its items to the collection's element, including items added or removed later.
    /// </summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T> where T : Attachable
    {
        private readonly List<T> attached = new();

        private protected AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (_, _) => Sync();
        }

        protected DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            Sync();
        }

        internal void Detach()
        {
            foreach (var item in attached)
                item.Detach();
            attached.Clear();
            AssociatedObject = null;
        }

        private void Sync()
        {
            foreach (var item in attached.Where(i => !Contains(i)).ToList())
            {
                item.Detach();
                attached.Remove(item);
            }
            if (AssociatedObject == null)
                return;
            foreach (var item in this.Where(i => !attached.Contains(i)).ToList())
            {
                item.Attach(AssociatedObject);
                attached.Add(item);
            }
        }
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        internal BehaviorCollection()
        {
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        internal TriggerCollection()
        {
        }

        protected override Freezable CreateInstanceCore() => new TriggerCollection();
    }

    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        internal TriggerActionCollection()
        {
        }

        protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
    }

    public abstract class Behavior : Attachable
    {
        private protected Behavior(Type associatedType) : base(associatedType)
        {
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    public abstract class TriggerAction : Attachable
    {
        private protected TriggerAction(Type associatedType) : base(associatedType)
        {
        }

        internal void CallInvoke(object parameter) => Invoke(parameter);

        protected abstract void Invoke(object parameter);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>
    /// Runs its actions, in order, each time it fires.
    /// </summary>
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Attachable
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly("Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));
        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        private protected TriggerBase() : base(typeof(DependencyObject))
        {
            // Held in a dependency property so the actions share the trigger's inheritance context.
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        protected override void OnAttached() => Actions.Attach(AssociatedObject);

        protected override void OnDetaching() => Actions.Detach();

        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions.ToList())
                action.CallInvoke(parameter);
        }
    }

    /// <summary>
    /// Fires on the named event of the element (a routed event through its CLR wrapper, or a plain CLR event),
    /// passing the event args to the actions. EventName is read when the trigger is attached.
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        private EventInfo subscribedEvent;
        private Delegate handler;

        public string EventName { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            subscribedEvent = AssociatedObject.GetType().GetEvent(EventName)
                ?? throw new ArgumentException($"{AssociatedObject.GetType().Name} has no event named '{EventName}'.");
            // The handler's (object, EventArgs) parameters accept any event args class the event passes.
            handler = Delegate.CreateDelegate(subscribedEvent.EventHandlerType, this,
                typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance));
            subscribedEvent.AddEventHandler(AssociatedObject, handler);
        }

        protected override void OnDetaching()
        {
            subscribedEvent?.RemoveEventHandler(AssociatedObject, handler);
            subscribedEvent = null;
            handler = null;
            base.OnDetaching();
        }

        private void OnEvent(object sender, EventArgs eventArgs) => InvokeActions(eventArgs);
    }

    /// <summary>
    /// Executes Command when it can execute, with CommandParameter when that is set, else with the event args
    /// when PassEventArgsToCommand is true, else with null.
    /// </summary>
    public sealed class InvokeCommandAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public bool PassEventArgsToCommand { get; set; }

        protected override void Invoke(object parameter)
        {
            var commandParameter = ReadLocalValue(CommandParameterProperty) != DependencyProperty.UnsetValue ? CommandParameter
                : PassEventArgsToCommand ? parameter : null;
            if (Command?.CanExecute(commandParameter) == true)
                Command.Execute(commandParameter);
        }
    }
}
