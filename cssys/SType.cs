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
				| (inherited ? 0 : BindingFlags.DeclaredOnly);
		}

		/// <summary>The static and instance methods, non-public ones too when nonPublic, and the base types' instance methods when inherited.</summary>
		public IEnumerable<MethodInfo> EnumMethods(bool nonPublic, bool inherited)
		{
			return RefType.GetMethods(Flags(nonPublic, inherited));
		}

		public IEnumerable<ConstructorInfo> EnumConstructors(bool nonPublic)
		{
			return RefType.GetConstructors(BindingFlags.Public | BindingFlags.Instance | (nonPublic ? BindingFlags.NonPublic : 0));
		}

		/// <summary>The properties, inherited instance ones included; non-public ones too when nonPublic.</summary>
		public IEnumerable<PropertyInfo> EnumPropertys(bool nonPublic)
		{
			return RefType.GetProperties(Flags(nonPublic, true));
		}

		/// <summary>The fields (an enum's members are its static fields), inherited instance ones included; non-public ones too when nonPublic.</summary>
		public IEnumerable<FieldInfo> EnumFields(bool nonPublic)
		{
			return RefType.GetFields(Flags(nonPublic, true));
		}

		public object CreateInstance()
		{
			return Activator.CreateInstance(RefType);
		}
	}
}
