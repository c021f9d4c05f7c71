using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileApp.Utils.Behaviors
{
	/// <summary>
	/// Runs Command when the element raises the event named EventName. The command gets
	/// CommandParameter, or the event's arguments when no parameter is set.
	/// </summary>
	public class EventToCommandBehavior : BehaviorBase<VisualElement>
	{
		public static readonly BindableProperty EventNameProperty = BindableProperty.Create(
			nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null, propertyChanged: OnEventNameChanged);

		public static readonly BindableProperty CommandProperty = BindableProperty.Create(
			nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
			nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

		private EventInfo _eventInfo;
		private Delegate _eventHandler;

		public string EventName
		{
			get => (string)GetValue(EventNameProperty);
			set => SetValue(EventNameProperty, value);
		}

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

		protected override void OnAttachedTo(VisualElement bindable)
		{
			base.OnAttachedTo(bindable);
			// RegisterEvent returns early while AssociatedObject is null. An EventName set before
			// attaching is hooked up here.
			RegisterEvent(EventName);
		}

		protected override void OnDetachingFrom(VisualElement bindable)
		{
			// DeregisterEvent does nothing without AssociatedObject, so it runs before the base
			// detach.
			DeregisterEvent();
			base.OnDetachingFrom(bindable);
		}

		private void RegisterEvent(string name)
		{
			if (string.IsNullOrWhiteSpace(name) || AssociatedObject == null)
				return;

			// An event name the element does not have throws instead of being ignored.
			_eventInfo = AssociatedObject.GetType().GetRuntimeEvent(name)
				?? throw new ArgumentException($"EventToCommandBehavior: {AssociatedObject.GetType().Name} has no event '{name}'.");
			// OnEvent takes (object, object), which binds to any event handler type.
			_eventHandler = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(_eventInfo.EventHandlerType, this);
			_eventInfo.AddEventHandler(AssociatedObject, _eventHandler);
		}

		private void DeregisterEvent()
		{
			if (_eventInfo == null || AssociatedObject == null)
				return;

			_eventInfo.RemoveEventHandler(AssociatedObject, _eventHandler);
			_eventInfo = null;
			_eventHandler = null;
		}

		private void OnEvent(object sender, object eventArgs)
		{
			// Event arguments are passed only while CommandParameter is null. An explicit null
			// parameter cannot be sent.
			var parameter = CommandParameter ?? eventArgs;
			if (Command != null && Command.CanExecute(parameter))
				Command.Execute(parameter);
		}

		private static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var behavior = (EventToCommandBehavior)bindable;
			// The old handler is removed first, so a renamed event never leaves two handlers
			// attached.
			behavior.DeregisterEvent();
			behavior.RegisterEvent((string)newValue);
		}
	}
}
