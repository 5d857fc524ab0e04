using System;
using System.Collections.Generic;
using System.Reflection;

namespace cssys
{
	/// <summary>Reflection over a type.</summary>
	public class SType
	{
		public SType(Type type)
		{
			RefType = type;
		}

		public Type RefType { get; }

		private BindingFlags Flags(bool nonPublic, bool inherited)
		{
			return BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance
				| (nonPublic ? BindingFlags.NonPublic : 0)
				| (inherited ? BindingFlags.FlattenHierarchy : BindingFlags.DeclaredOnly);
		}

		/// <summary>The static and instance methods, non-public ones too when nonPublic, and those of the base types when inherited.</summary>
		public IEnumerable<MethodInfo> EnumMethods(bool nonPublic, bool inherited)
		{
			return RefType.GetMethods(Flags(nonPublic, inherited));
		}
	}
}
