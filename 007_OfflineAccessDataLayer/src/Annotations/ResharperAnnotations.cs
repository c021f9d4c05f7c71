using System;

namespace OfflineAccessDataLayer.Annotations
{
	/// <summary>
	///     Indicates that the value of the marked element could be <c>null</c> sometimes,
	///     so the check for <c>null</c> is necessary before its usage.
	/// </summary>
	/// <example>
	///     [CanBeNull] public object? Test() { return null; } public override string? ToString() { return
	///     null; }
	/// </example>
	[AttributeUsage(
		AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field |
		AttributeTargets.Event | AttributeTargets.Delegate | AttributeTargets.GenericParameter | AttributeTargets.Class |
		AttributeTargets.Interface)
	]
	public sealed class CanBeNullAttribute : Attribute
	{
	}

	/// <summary>
	///     Indicates that the value of the marked element can never be <c>null</c>.
	/// </summary>
	/// <example>
	///     [NotNull] public object Foo() { return null; // Warning: Possible 'null' assignment }
	/// </example>
	[AttributeUsage(
		AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field |
		AttributeTargets.Event | AttributeTargets.Delegate | AttributeTargets.GenericParameter | AttributeTargets.Class |
		AttributeTargets.Interface)
	]
	public sealed class NotNullAttribute : Attribute
	{
	}

	/// <summary>
	///     Can be applied to symbols of types derived from IEnumerable as well as to symbols of Task
	///     and Lazy classes to indicate that the value of a collection item, of the Task.Result property
	///     or of the Lazy.Value property can never be null.
	/// </summary>
	[AttributeUsage(
		AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field |
		AttributeTargets.Delegate
	)]
	public sealed class ItemNotNullAttribute : Attribute
	{
	}

	/// <summary>
	///     Can be applied to symbols of types derived from IEnumerable as well as to symbols of Task
	///     and Lazy classes to indicate that the value of a collection item, of the Task.Result property
	///     or of the Lazy.Value property can be null.
	/// </summary>
	[AttributeUsage(
		AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field |
		AttributeTargets.Delegate
	)]
	public sealed class ItemCanBeNullAttribute : Attribute
	{
	}

	/// <summary>
	///     Indicates that the method raises PropertyChanged for the property whose name it gets.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
	{
	}
}
