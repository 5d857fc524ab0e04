/*
 * Builds lookup tables of the static methods and properties of one given type, so script code can
 * find them by name. Setup walks the type's methods through cssys.SType. GetSysMethods turns each
 * method into one SysMethod per allowed argument count, and Setup files these under the FirstLower
 * form of the name. Once a name repeats, every entry for it moves to a table keyed by name plus
 * argument types, and the name leaves the plain table. Properties go into a third table, except
 * those with exactly one index parameter. Setup must run before the tables or AllMembers hold
 * anything.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using cssys;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;
using System.ComponentModel;

namespace dorritia
{
	public class SystemMethods
	{
		public SystemMethods(Type type)
		{
			this._type = type;
		}

		public bool Setup()
		{
			cssys.SType stype = new cssys.SType(this._type);

			List<string> removeMethodNames = new List<string>();

			foreach (MethodInfo methodInfo in stype.EnumMethods(false, false))
			{
				if (!methodInfo.IsStatic)
					continue;

				SysMethod[] sysmethods = GetSysMethods(methodInfo);
				if (sysmethods == null)
					continue;

				// A name seen once stays in _methods. When it appears again, both the earlier and
				// the new SysMethod move to _methodsWithType, and _methods keeps a null value as a
				// marker, so a third variant goes straight to _methodsWithType. One method F(a, b
				// = 1) already yields F(a) and F(a, b), which collide under one name.
				foreach (SysMethod sysmethod in sysmethods)
				{
					string name = sysmethod.Name.FirstLower();
					if (!this._methods.ContainsKey(name))
						this._methods[name] = sysmethod;
					else
					{
						var sysmethod2 = this._methods[name];
						if (sysmethod2 != null)
						{
							this._methodsWithType[sysmethod2.Arguments.GetWithName(name)] = sysmethod2;
							this._methodsWithType[sysmethod.Arguments.GetWithName(name)] = sysmethod;
							this._methods[name] = null;
							removeMethodNames.Add(name);
						}
						else   //There's more than one function with the same name, but different parameters
							this._methodsWithType[sysmethod.Arguments.GetWithName(name)] = sysmethod;
					}
				}
			}

			// The null markers are removed only after the loop. Removing them inside it would let
			// a third overload find no key and land back in _methods.
			foreach (string name in removeMethodNames)
			{
				this._methods.Remove(name);
			}

			foreach (PropertyInfo property in stype.EnumPropertys(false))
			{
				SysProperty sysproperty = GetSysProperty(property);
				if (sysproperty == null)
					continue;

				// A later property whose lowered name matches an earlier one overwrites it.
				this._properties[sysproperty.Name.FirstLower()] = sysproperty;
			}

			return true;
		}

		public Type Type => this._type;
		public Dictionary<string, SysMethod> Methods => this._methods;
		public Dictionary<SysTypesWithName, SysMethod> MethodsWithType => this._methodsWithType;
		public Dictionary<string, SysProperty> Properties => this._properties;


		/// <summary>
		/// binding all parameters to convert
		/// </summary>
		/// <param name="method"></param>
		/// <returns></returns>
		protected SysMethod[] GetSysMethods(MethodInfo method)
		{
			// A leading parameter whose name starts with "_" is dropped from the argument list,
			// and its name without the underscore becomes compatibleName. For example, (_ctx, int
			// x) gives compatibleName "ctx" and one argument type, int.
			ParameterInfo[] parameters = method.GetParameters();
			string compatibleName = null;
			if (parameters.Length != 0 && parameters[0].Name.StartsWith("_"))
			{
				compatibleName = parameters[0].Name.Substring(1);
				parameters = parameters.Where((e, i) => i != 0).ToArray();
			}

			// Counts the parameters before the first one that is both optional and has a default;
			// every parameter after that point is treated as optional.
			int paramMinCount = 0;
			foreach (var param in parameters)
			{
				if (param.Attributes.HasFlag(ParameterAttributes.Optional) &&
					param.Attributes.HasFlag(ParameterAttributes.HasDefault))
					break;

				++paramMinCount;
			}

			List<SysMethod> methodes = new List<SysMethod>();
			// Adds one SysMethod per prefix length, from paramMinCount through all parameters.
			// (int a, int b = 0, int c = 0) gives entries with 1, 2 and 3 argument types, and each
			// still passes 3 as the full count.
			for (int i = paramMinCount; i <= parameters.Length; ++i)
			{
				Type[] methodParamTypes = parameters.Select(v => v.ParameterType).Where((v, j) => j < i).ToArray();

				string name = method.Name;

				try
				{
					methodes.Add(new SysMethod(name, method, new SysTypes(methodParamTypes),
						new SysType(method.ReturnType), compatibleName, parameters.Length));
				}
				catch (Exception ex)
				{
					// An arity whose SysMethod constructor throws is dropped alone; if every arity
					// fails, null is returned and Setup skips the method.
					continue;
				}
			}

			if (methodes.Count <= 0)
				return null;

			return methodes.ToArray();
		}
		protected SysProperty GetSysProperty(PropertyInfo property)
		{
			// Returns null for a property with exactly one index parameter and for any failure
			// building its SysType or SysProperty; indexType is always null here.
			try
			{

				var propertyType = new SysType(property.PropertyType);
				if (property.GetIndexParameters().Length == 1)
					return null;

				string name = property.Name;
				SysType indexType = null;

				return new SysProperty(name, property, propertyType, indexType);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Hashing and Equals both use only the wrapped Type, so two instances built for the same
		/// type compare equal.
		/// </summary>
		public override int GetHashCode() => this._type.GetHashCode();

		public override bool Equals(object obj)
		{
			var dest = obj as SystemMethods;
			if (dest == null) return false;

			return this._type.Equals(dest._type);
		}

		/// <summary>
		/// Yields only the values of _methods, so overloads moved to _methodsWithType and all
		/// properties are left out.
		/// </summary>
		public IEnumerable<object> AllMembers
		{
			get
			{
				foreach (var pair in this._methods)
					yield return pair.Value;
			}
		}
		public string Description
		{
			// Writes a header with the type's SpaceName, then one tab-indented ToString line per
			// member from AllMembers, then a closing brace.
			get
			{
				StringBuilder result = new StringBuilder();
				result.AppendLine($"Claass {this._type.SpaceName()} {{");

				foreach (var member in this.AllMembers)
					result.AppendLine("\t" + member.ToString());

				result.Append("}");

				return result.ToString();
			}
		}

		public override string ToString()
		{
			return "SystemMethods:" + this._type.Name;
		}


		protected Type _type;
		protected Dictionary<string, SysMethod> _methods = new Dictionary<string, SysMethod>();
		protected Dictionary<SysTypesWithName, SysMethod> _methodsWithType = new Dictionary<SysTypesWithName, SysMethod>();
		protected Dictionary<string, SysProperty> _properties = new Dictionary<string, SysProperty>();
	}
}
