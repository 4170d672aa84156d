// Stand-in for the game engine: the attributes scripts put on classes, fields and methods.
using System;

namespace UnityEngine
{
	// Marks a non-public field that the engine stores with the object.
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	// The component AddComponent adds first when the class is added.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}

	// Marks a method that NetworkView.RPC may call by name.
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPC : Attribute
	{
	}
}
