// Stand-in for the Unity engine's script attributes: no registry serves Unity.
using System;

namespace UnityEngine
{
	/// <summary>Marks a non-public field as saved and copied like a public one.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed partial class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed partial class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract partial class PropertyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public partial class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;

		public HeaderAttribute(string header) => this.header = header;
	}

	public partial class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;

		public TooltipAttribute(string tooltip) => this.tooltip = tooltip;
	}

	public sealed partial class RangeAttribute : PropertyAttribute
	{
		public readonly float min, max;

		public RangeAttribute(float min, float max)
		{
			this.min = min;
			this.max = max;
		}
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public partial class SpaceAttribute : PropertyAttribute
	{
		public readonly float height;

		public SpaceAttribute(float height) => this.height = height;
	}

	/// <summary>AddComponent adds the required component first when it is missing.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed partial class RequireComponent : Attribute
	{
		public Type m_Type0;

		/// <summary>
		/// Only this one-type constructor exists in this stub; Unity's RequireComponent also has
		/// constructors taking two or three types, kept in m_Type1 and m_Type2.
		/// </summary>
		public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class DisallowMultipleComponent : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class DefaultExecutionOrder : Attribute
	{
		public DefaultExecutionOrder(int order) => this.order = order;

		public int order { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class CreateAssetMenuAttribute : Attribute
	{
		public string menuName { get; set; }
		public string fileName { get; set; }
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed partial class ContextMenu : Attribute
	{
		public readonly string menuItem;

		public ContextMenu(string itemName) => menuItem = itemName;
	}

	public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1 }

	/// <summary>The static method runs at start (EngineHost.RunInitializeHooks).</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed partial class RuntimeInitializeOnLoadMethodAttribute : Attribute
	{
		/// <summary>
		/// Only this constructor exists in this stub; Unity also has a parameterless one, which
		/// sets loadType to AfterSceneLoad.
		/// </summary>
		public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) => this.loadType = loadType;

		public RuntimeInitializeLoadType loadType { get; }
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed partial class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute(string oldName) => this.oldName = oldName;

		public string oldName { get; }
	}
}
