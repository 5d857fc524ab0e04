/*
 * Describes one .NET type for the script interpreter: its public constructors, methods, operator
 * overloads, properties, indexers and fields, and how its values convert to other script types.
 * Setup fills the lookup tables once, optionally merging in the public methods of an extension
 * class. After that, the Get* lookups, CallStaticMethod, GetStaticValue, CanConvertTo and
 * ConvertTo only read those tables. Each registered method, with one variant per arity its default
 * parameters allow, is filed under its lowered name until that name repeats; from then on all its
 * variants live in a table keyed by name plus argument types.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using cssys;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Collections;

namespace dorritia
{
	public class SystemObjectType
	{
		/// <summary>
		/// Name given to a property with one index parameter; such indexers are stored in
		/// _propertiesWithType, keyed by their index type.
		/// </summary>
		public const string INDEXER_NAME = "#Indexer";
		public  const string CAST_TO_NAME = "_castTo";

		/// <summary>
		/// Maps the special names of operator methods to the names scripts use; "-unary" keeps
		/// negation apart from binary "-". A method not listed here keeps its own name.
		/// </summary>
		static protected Dictionary<string, string> s_operatorNames = new Dictionary<string, string>()
		{
			{ "op_Implicit", CAST_TO_NAME},
			{ "op_Addition", "+" },
			{ "op_Subtraction", "-" },
			{ "op_Multiply", "*" },
			{ "op_Division", "/" },
			{ "op_Modulus", "%" },
			{ "op_ExclusiveOr", "^" },
			{ "op_BitwiseAnd", "&" },
			{ "op_BitwiseOr", "|" },
			{ "op_OnesComplement", "~" },
			{ "op_UnaryNegation", "-unary" },
			{ "op_LessThan", "<" },
			{ "op_LessThanOrEqual", "<=" },
			{ "op_GreaterThan", ">" },
			{ "op_GreaterThanOrEqual", ">=" },
			{ "op_Equality", "==" },
			{ "op_Inequality", "!=" }
		};

		public SystemObjectType(Type type)
		{
			this._type = type;
			this._name = type.Name;
			this._isEnum = type.IsEnum;
			// Flags are computed once from the type; List<int>, for example, sets _hasEnumerator
			// but not _isEnumerator.
			this._hasEnumerator = typeof(IEnumerable).IsAssignableFrom(type);
			this._isEnumerator = typeof(IEnumerator).IsAssignableFrom(type);
		}

		public bool Setup(Type extendClassType)
		{
			cssys.SType stype = new cssys.SType(this._type);
			// Order matters: constructors, own methods, extension methods, removal of the null
			// markers, properties, then fields. The markers are removed only after the extension
			// methods, so an extension overload that collides with one of the type's own methods
			// still sees the marker.
			foreach (ConstructorInfo constructor in stype.EnumConstructors(true))
			{
				if (!constructor.IsPublic) continue;

				SysConstructor[] sysconstructors = GetSysConstructors(constructor);
				if (sysconstructors != null)
                {
					foreach (SysConstructor sysconstructor in sysconstructors)
						this._constructors[sysconstructor.Arguments] = sysconstructor;
				}
			}

			List<string> removeMethodNames = new List<string>();
			foreach (MethodInfo method in stype.EnumMethods(false, true))
			{
				if(!method.IsPublic)
					continue; //must be public

				SysMethod[] sysmethods = GetSysMethods(method);
				if (sysmethods == null)
					continue;

				foreach (SysMethod sysmethod in sysmethods)
                {
					// Same collision scheme as below: the first variant goes to _methods; on a
					// repeat, all variants move to _methodsWithType and a null value marks the
					// name.
					string name = sysmethod.Name.FirstLower();
					if (!this._methods.ContainsKey(name))
						this._methods[name] = sysmethod;
					else
                    {
						var sysmethod2 = this._methods[name];
						if(sysmethod2 != null)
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

			if (extendClassType != null)
			{
				cssys.SType sExtendedType = new cssys.SType(extendClassType);
				foreach (MethodInfo method in sExtendedType.EnumMethods(false, false))
				{
					if (!method.IsPublic)
						continue; //must be public

					SysMethod[] sysmethods = GetSysMethods(method);
					if (sysmethods == null)
						continue;

					foreach (SysMethod sysmethod in sysmethods)
					{
						sysmethod.IsExtend = true; //this method is in extended object
						string name = sysmethod.Name.FirstLower();
						// GetHashCode, Equals and ToString from the extension class are not
						// registered, so they never shadow or overload the type's own members.
						if (sysmethod.Name != "GetHashCode" && sysmethod.Name != "Equals" && sysmethod.Name != "ToString")
                        {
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
				}
			}

			foreach(string name in removeMethodNames)
            {
				this._methods.Remove(name);
			}

			foreach (PropertyInfo property in stype.EnumPropertys(false))
			{
				SysProperty sysproperty = GetSysProperty(property);
				if (sysproperty == null)
					continue;

				// A type with indexers this[int] and this[string] gets two _propertiesWithType
				// entries; plain properties are keyed by their lowered name.
				if (sysproperty.IndexType == null)
					this._properties[sysproperty.Name.FirstLower()] = sysproperty;
				else
					this._propertiesWithType[sysproperty.IndexType] = sysproperty;
			}

			foreach (FieldInfo field in stype.EnumFields(!this._isEnum))
			{
				if(!field.IsPublic) continue;

				SysProperty sysproperty = GetSysProperty(field);
				if (sysproperty == null)
					continue;

				// Field names are stored unchanged, not lowered, in the same table as properties,
				// so a field overwrites a property whose lowered name equals the field's name.
				this._properties[sysproperty.Name] = sysproperty;
			}

			return true;
		}

		public string Name => this._name;
		public Type Type=> this._type;
		public bool IsEnum => this._isEnum;
		public bool HasEnumerator => this._hasEnumerator;
		public bool IsEnumerator => this._isEnumerator;
		public Dictionary<SysTypes, SysConstructor> Constructors => this._constructors;
		public Dictionary<string, SysMethod> Methods => this._methods;
		public Dictionary<SysTypesWithName, SysMethod> MethodsWithType => this._methodsWithType;
		public Dictionary<string, SysProperty> Properties => this._properties;
		public Dictionary<SysType, SysProperty> PropertiesWithType => this._propertiesWithType;

		/// <summary>
		/// Exact match on the argument types only; there is no fallback by arity or conversion.
		/// </summary>
		public SysConstructor GetConstructor(params SType[] argsTypes)
		{
			var key = new SysTypes(argsTypes);
			if (this._constructors.ContainsKey(key))
				return this._constructors[key];

			return null;
		}

		/// <summary>
		/// Tries the exact name-plus-types key first, then the name-only table. That table holds
		/// only names that were never overloaded, and there the argument types are not checked.
		/// Keys were built from the FirstLower form of the name, so callers must pass that form.
		/// </summary>
		public SysMethod GetMethodWithParameters(string name, params SType[] argsTypes)
		{
			var key = new SysTypesWithName(name, argsTypes);
			if (this._methodsWithType.ContainsKey(key))
				return this._methodsWithType[key];
			if (this._methods.ContainsKey(name))
				return this._methods[name];

			return null;
		}
		/// <summary>
		/// With an index type, a type that has exactly one indexer returns it whatever index type
		/// is asked for, and name is not used. With two or more indexers, only an exact SysType
		/// match is returned.
		/// </summary>
		public SysProperty GetProperty(string name, SType indexType)
		{
			if (indexType == null)
			{
				if (this._properties.ContainsKey(name))
					return this._properties[name];

				return null;
			}
			else
			{
				if(this._propertiesWithType.Count == 1)
                {
					var enumerator = this._propertiesWithType.GetEnumerator();
					enumerator.MoveNext();
					var pair = enumerator.Current;
					return pair.Value;
                }
				var key = new SysType(indexType);
				if (this._propertiesWithType.ContainsKey(key))
					return this._propertiesWithType[key];

				return null;
			}
		}

		/// <summary>
		/// Returns null for an unknown name, and throws when the member found is an instance
		/// member; the static value is read with a null target and no index.
		/// </summary>
		public SValue GetStaticValue(Script script, string name)
		{
			if(this._properties.ContainsKey(name))
			{
				var sysProperty = this._properties[name];
				if(!sysProperty.IsStatic)
					throw new DebuggerException(script.Interpreter.LastSyntax, "Reference property '%s' is not a static member.", name);

				return sysProperty.GetValue(script, null, null);
			}

			return null;
		}

		public SValue CallStaticMethod(Script script, string name, params SValue[] args)
		{
			SType[] argTypes = args.Select(v => v.Type).ToArray();
			var sysMethod = GetMethodWithParameters(name, argTypes);
			if (sysMethod != null)
				return CallStaticMethod(script, sysMethod, name, args);

			throw new DebuggerException(script.Interpreter.LastSyntax, "This object hash no member function named '%s' to call.", name);
		}
		/// <summary>
		/// When the method declares a special argument name, the matching object is fetched from
		/// the script and passed to the call with the script arguments.
		/// </summary>
		public SValue CallStaticMethod(Script script, SysMethod method, string name, params SValue[] args)
		{
			SType[] argTypes = args.Select(v => v.Type).ToArray();
			if (!method.IsStatic)
				throw new DebuggerException(script.Interpreter.LastSyntax, "Called function '%s' is not a static member.", name);

			try
			{
				Object specialObject = null;
				if (method.SpecialArgumentName != null)
					specialObject = script.GetSpecialObject(method.SpecialArgumentName);

				return method.CallStaticMethod(script, specialObject, args);
			}
			catch (DebuggerException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new DebuggerException(script.Interpreter.LastSyntax, "With calling system function '%s': '%s'.", name, (ex.InnerException ?? ex).Message);
			}
		}

		/// <summary>
		/// Three routes, tried in order: the target's .NET type accepts this type by assignment; an
		/// enum converts to anything that accepts Number; otherwise an implicit operator found by
		/// GetCastMethod.
		/// </summary>
		public bool CanConvertTo(SType type)
		{
			SystemObjectType sysType = type.SystemObjectType;
			if (sysType != null)
			{
				if (sysType.Type.IsAssignableFrom(this._type))
					return true;
			}

			if(this._isEnum)
				return type.CanConvertTo(new SType(STypes.Number));

			return GetCastMethod(type) != null;
		}
		/// <summary>
		/// The implicit operator keyed (target, this type), or null. A cast found by its name alone
		/// converts to another type, so it does not count.
		/// </summary>
		protected SysMethod GetCastMethod(SType type)
		{
			// The key has the target first and this type second. This matches GetSysMethods, which
			// puts an implicit operator's return type before its parameters: implicit operator
			// double(Meter m) is filed under (double, Meter).
			var sysMethod = GetMethodWithParameters(CAST_TO_NAME, type, new SType(this));
			return sysMethod != null && sysMethod.Arguments.Equals(new SysTypes(type, new SType(this))) ? sysMethod : null;
		}
		/// <summary>
		/// An assignable target returns the same object wrapped again. Otherwise a non-enum uses an
		/// implicit operator if one exists, and an enum becomes its int value when the target
		/// accepts Number. Every other case returns new SValue(script) rather than throwing.
		/// </summary>
		public SValue ConvertTo(Script script, object obj, SType type)
		{
			SystemObjectType sysType = type.SystemObjectType;
			if (sysType != null)
			{
				if (sysType.Type.IsAssignableFrom(this._type))
					return new SValue(script, obj);
			}

			if (!this._isEnum)
			{
				var sysMethod = GetCastMethod(type);
				if (sysMethod != null)
				{
					return CallStaticMethod(script, sysMethod, CAST_TO_NAME, new SValue(script, obj));
				}

				else if (obj.GetType() == typeof(Group))
				{
					STypes comeType = type.Type;
					switch (comeType)
					{
						case STypes.Number: return new SValue(script, ((Group)obj).Index);
						case STypes.String: return new SValue(script, ((Group)obj).Value);
					}

					return new SValue(script);
				}

				return new SValue(script);
			}
			else
            {
				if (this._isEnum && type.CanConvertTo(new SType(STypes.Number)))
					return new SValue(script, (int)obj);

				return new SValue(script);
			}
		}


		/// <summary>
		/// binding all parameters to convert
		/// </summary>
		/// <param name="constructor"></param>
		/// <returns></returns>
		protected SysConstructor[] GetSysConstructors(ConstructorInfo constructor)
		{
			// Same arity expansion as GetSysMethods; each SysConstructor receives this type and
			// the full parameter count.
			ParameterInfo[] parameters = constructor.GetParameters();
			string compatibleName = null;
			if (parameters.Length != 0 && parameters[0].Name.StartsWith("_"))
			{
				compatibleName = parameters[0].Name.Substring(1);
				parameters = parameters.Where((e, i) => i != 0).ToArray();
			}

			int paramMinCount = 0;
			foreach (var param in parameters)
			{
				if (param.Attributes.HasFlag(ParameterAttributes.Optional) &&
					param.Attributes.HasFlag(ParameterAttributes.HasDefault))
					break;

				++paramMinCount;
			}

			List<SysConstructor> constructors = new List<SysConstructor>();
			for (int i = paramMinCount; i <= parameters.Length; ++i)
			{
				Type[] constructorParamTypes = parameters.Select(v => v.ParameterType).Where((v, j) => j < i).ToArray();
				try
				{
					constructors.Add(new SysConstructor(this, constructor, new SysTypes(constructorParamTypes), compatibleName, parameters.Length));
				}
				catch (Exception ex)
				{
					continue;
				}
			}

			if (constructors.Count <= 0)
				return null;

			return constructors.ToArray();
		}
		protected SysMethod[] GetSysMethods(MethodInfo method)
		{
			ParameterInfo[] parameters = method.GetParameters();
			string compatibleName = null;
			if (parameters.Length != 0 && parameters[0].Name.StartsWith("_"))
			{
				// The leading-underscore form is only accepted on static methods; an instance
				// method that uses it is not registered at all.
				if(!method.IsStatic)
                {
					return null;
				}
				compatibleName = parameters[0].Name.Substring(1);
				parameters = parameters.Where((e, i) => i != 0).ToArray();
			}

			int paramMinCount = 0;
			foreach (var param in parameters)
			{
				if(param.Attributes.HasFlag(ParameterAttributes.Optional) &&
					param.Attributes.HasFlag(ParameterAttributes.HasDefault))
					break;

				++paramMinCount;
			}

			List<SysMethod> methodes = new List<SysMethod>();
			for (int i = paramMinCount; i <= parameters.Length; ++i)
			{
				Type[] methodParamTypes = parameters.Select(v => v.ParameterType).Where((v, j) => j < i).ToArray();

				string name;
				if (s_operatorNames.ContainsKey(method.Name))
				{
					name = s_operatorNames[method.Name];
					// All implicit operators share CAST_TO_NAME, so the return type is put at the
					// front of the argument types. This keeps each conversion target under its own
					// key: op_Implicit(Meter) returning double gets (double, Meter).
					if (name == CAST_TO_NAME)
					{
						Type[] newParams = new Type[methodParamTypes.Length + 1];
						newParams[0] = method.ReturnType;
						for (int j = 0; j < methodParamTypes.Length; ++j) newParams[j + 1] = methodParamTypes[j];
						methodParamTypes = newParams;
					}
				}
				else
					name = method.Name;

				try
				{
					methodes.Add(new SysMethod(name, method, new SysTypes(methodParamTypes), 
						new SysType(method.ReturnType), compatibleName, parameters.Length));
				}
				catch (Exception ex)
				{
					continue;
				}
			}

			if (methodes.Count <= 0)
				return null;

			return methodes.ToArray();
		}
		protected SysProperty GetSysProperty(PropertyInfo property)
		{
			try
			{
				var propertyType = new SysType(property.PropertyType);
				ParameterInfo[] indexParams = property.GetIndexParameters();
				string name;
				SysType indexType;
				// One index parameter makes an indexer named INDEXER_NAME with that parameter's
				// type; a property with no index parameters, or with more than one, is filed under
				// its own name with a null index type.
				if (indexParams.Length == 1)
				{
					name = INDEXER_NAME;
					indexType = new SysType(indexParams[0].ParameterType);
				}
				else
				{
					name = property.Name;
					indexType = null;
				}

				return new SysProperty(name, property, propertyType, indexType);
			}
			catch (Exception)
			{
				return null;
			}
		}
		/// <summary>
		/// A field becomes a SysProperty with no index type; any failure gives null, and Setup
		/// skips that field.
		/// </summary>
		protected SysProperty GetSysProperty(FieldInfo filed)
		{
			try
			{
				var fieldType = new SysType(filed.FieldType);

				return new SysProperty(filed.Name, filed, fieldType);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Hashing and Equals use only the wrapped Type.
		/// </summary>
		public override int GetHashCode() => this._type.GetHashCode();

		public override bool Equals(object obj)
		{
			var dest = obj as SystemObjectType;
			if (dest == null) return false;

			return this._type.Equals(dest._type);
		}

		/// <summary>
		/// For an enum, yields only properties and indexers, which include its public fields. For
		/// other types, yields constructors, plain methods, overloaded methods, properties and
		/// indexers, in that order.
		/// </summary>
		public IEnumerable<object> AllMembers
		{
			get
			{
				StringBuilder result = new StringBuilder();

				if (this._isEnum)
				{
					foreach (var pair in this._properties)
						yield return pair.Value;
					foreach (var pair in this._propertiesWithType)
						yield return pair.Value;
				}
				else
				{
					result.AppendLine($"Class {this._type.SpaceName()} {{");

					foreach (var pair in this._constructors)
						yield return pair.Value;

					foreach (var pair in this._methods)
						yield return pair.Value;
					foreach (var pair in this._methodsWithType)
						yield return pair.Value;

					foreach (var pair in this._properties)
					{
						yield return pair.Value;
					}
					foreach (var pair in this._propertiesWithType)
					{
						yield return pair.Value;
					}
				}
			}
		}
		public string Description
		{
			get
			{
				// The header says Enum or Class depending on _isEnum; the member lines come from
				// AllMembers.
				StringBuilder result = new StringBuilder();

				if (this._isEnum)
				{
					result.AppendLine($"Enum {this._type.SpaceName()} {{");
				}
				else
				{
					result.AppendLine($"Class {this._type.SpaceName()} {{");
				}

				foreach (var member in this.AllMembers)
					result.AppendLine("\t" + member.ToString());

				result.Append("}");

				return result.ToString();
			}
		}

		public override string ToString()
		{
			return "SystemType:" + this._name;
		}




		protected string _name;
		protected Type _type;
		protected bool _isEnum;
		protected bool _hasEnumerator;
		protected bool _isEnumerator;
		/// <summary>
		/// Keyed by argument types only, without a name.
		/// </summary>
		protected Dictionary<SysTypes, SysConstructor> _constructors = new Dictionary<SysTypes, SysConstructor>();
		/// <summary>
		/// During Setup, a null value marks a name that has moved to _methodsWithType; Setup
		/// removes those entries before it returns.
		/// </summary>
		protected Dictionary<string, SysMethod> _methods = new Dictionary<string, SysMethod>();
		protected Dictionary<SysTypesWithName, SysMethod> _methodsWithType = new Dictionary<SysTypesWithName, SysMethod>();
		protected Dictionary<string, SysProperty> _properties = new Dictionary<string, SysProperty>();
		/// <summary>
		/// Keyed by the indexer's single index type.
		/// </summary>
		protected Dictionary<SysType, SysProperty> _propertiesWithType = new Dictionary<SysType, SysProperty>();
	}
}
