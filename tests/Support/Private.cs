using System;
using System.Reflection;

namespace Brimstone.Tests.Support
{
	/// <summary>
	/// Reads what the game keeps to itself (a panel's HUD, a menu's state), for the tests' checks.
	/// </summary>
	public static class Private
	{
		/// <summary>
		/// Reads a field or property, or calls a method without arguments, of any visibility on the
		/// object's type or its base types.
		/// </summary>
		public static object Member(object target, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, flags);
				if (field != null) return field.GetValue(target);
				PropertyInfo property = type.GetProperty(name, flags);
				if (property != null) return property.GetValue(target);
				MethodInfo method = type.GetMethod(name, flags, null, Type.EmptyTypes, null);
				if (method != null) return method.Invoke(target, null);
			}
			throw new MissingMemberException(target.GetType().Name, name);
		}
	}
}
