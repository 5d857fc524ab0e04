/*
 * Wraps reflected .NET constructors, methods, properties and fields so that script values (SValue)
 * can be passed to them and their results come back as SValue. SysType pairs a script type with a
 * native Type and converts a single value through SystemObjectManager. SysTypes holds the ordered
 * parameter list and converts whole argument arrays, padding missing trailing arguments with
 * Type.Missing. SysConstructor and SysMethod build those arrays, optionally put a special argument
 * object in front, invoke through reflection and wrap any failure in a DebuggerException tied to
 * the interpreter's last syntax. SysProperty reads and writes properties, indexers and fields in
 * the same way.
 */
using cssys;
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace dorritia
{
	/// <summary>
	/// Holds either a script type pair (NType, SType) or a native Type. The native form always
	/// reports NType.SystemObject, and the script form leaves Type null.
	/// </summary>
	public class NTypeNode
	{
		private NType ntype;
		private SType stype;
		private Type type;

		public NTypeNode(NType ntype, SType stype)
		{
			this.ntype = ntype;
			this.stype = stype;
			this.type = null;
		}

		public NTypeNode(Type type)
		{
			this.type = type;
			this.ntype = NType.SystemObject;
			this.stype = new SType(STypes.SystemObject);
		}

		public NType NType { get { return ntype; } }
		public SType SType { get { return stype; } }
		public Type Type { get { return type; } }
	}

	public class SysType
	{
		private SType type;
		private Type nativeType;
		public SysType(Type nativeType)
		{
			this.nativeType = nativeType;
			// The script type is looked up from the native type through SType.GetType.
			this.type = SType.GetType(this.nativeType);
		}

		public SysType(SType type)
		{
			this.type = type;
			// Built this way, NativeType is null, and ConvertValue passes that null on as the
			// target type.
			this.nativeType = null;
		}

		public SType Type { get { return type; } }
		public Type NativeType { get { return nativeType; } }

		public object ConvertValue(Script script, SValue svalue)
		{
			return SystemObjectManager.ConvertToNativeValue(script, svalue, nativeType);
		}

		public override int GetHashCode()
		{
			// Hash and equality use only the script type, so two entries with the same SType but
			// different native types count as equal.
			return type.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			SysType v = obj as SysType;
			if(v == null)
			{
				return false;
			}
			return type.Equals(v.type);
		}

		public override string ToString()
		{
			return type.ToString();
		}
	}

	public class SysTypes
	{
		private SysType[] types;
		public SysTypes(params Type[] nativeTypes)
		{
			types = nativeTypes.Select((type) =>
			{
				return new SysType(type);
			}).ToArray();
		}

		public SysTypes(params SType[] types)
		{
			this.types = types.Select((type) =>
			{
				return new SysType(type);
			}).ToArray();
		}

		public SysType[] Types { get { return types; } }

		public SysType this[int index] { get { return types[index]; } }

		/// <summary>
		/// Converts each given value with the parameter type at the same position, then fills the
		/// remaining slots up to argumentCount with Type.Missing so reflection can use the
		/// parameters' default values. Example: argumentCount 3 and two values give [converted0,
		/// converted1, Type.Missing]. The parameter list needs at least as many entries as there
		/// are values.
		/// </summary>
		public object[] ConvertValues(Script script, SValue[] svalues, int argumentCount)
		{
			object[] objs = new object[argumentCount];
			int i = 0;
			for(; i < svalues.Length; i++)
			{
				SysType sysType = types[i];
				objs[i] = sysType.ConvertValue(script, svalues[i]);
			}
			for(; i < argumentCount; i++)
			{
				objs[i] = Type.Missing;
			}
			return objs;
		}

		/// <summary>
		/// Skips the first parameter type and pairs the rest, in order, with the given values:
		/// types [A, B, C] and values [x, y] give [x as B, y as C]. Fewer values than remaining
		/// types throws, and extra values are ignored. The conversions run when ToArray enumerates
		/// the query.
		/// </summary>
		public object[] ConvertValuesExcludeFirst(Script script, SValue[] svalues)
		{
			var itr = svalues.GetEnumerator();
			return types.Where((v, i) => { return i != 0; }).Select((type) =>
			{
				if(itr.MoveNext())
				{
					return type.ConvertValue(script, (SValue)itr.Current);
				}
				else
				{
					throw new ArgumentException("Invalid argument count!");
				}
			}).ToArray();
		}

		public SysTypesWithName GetWithName(string name)
		{
			return new SysTypesWithName(name, this);
		}

		/// <summary>
		/// Summing makes the hash independent of order, while Equals still needs the same order.
		/// The sum wraps around instead of overflowing.
		/// </summary>
		public override int GetHashCode()
		{
			return types.Aggregate(0, (sum, type) =>
			{
				return unchecked(sum + type.GetHashCode());
			});
		}
		public override bool Equals(object obj)
		{
			SysTypes v = obj as SysTypes;
			if(v == null)
			{
				return false;
			}
			return types.SequenceEqual(v.types);
		}

		public override string ToString()
		{
			// Lists the script type of each parameter separated by ", ", so two parameters print
			// as "A, B" and an empty list gives an empty string.
			StringBuilder sb = new StringBuilder();
			bool isFirst = true;
			foreach(SysType stype in types)
			{
				if(isFirst)
				{
					isFirst = false;
				}
				else
				{
					sb.Append(", ");
				}
				sb.Append(stype.Type.ToString());
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// Pairs a name with a parameter list; equality needs the same name and the same types in the
	/// same order.
	/// </summary>
	public class SysTypesWithName
	{
		private string name;
		private SysTypes types;

		public SysTypesWithName(string name, SysTypes types)
		{
			this.name = name;
			this.types = types;
		}

		public SysTypesWithName(string name, SType[] types)
		{
			this.name = name;
			this.types = new SysTypes(types);
		}

		public string Name { get { return name; } }
		public SysTypes Types { get { return types; } }

		public override int GetHashCode()
		{
			// Combines the order-independent list hash with the name hash by XOR.
			return types.GetHashCode() ^ name.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			SysTypesWithName v = obj as SysTypesWithName;
			if(v == null)
			{
				return false;
			}
			return name == v.name && types.Equals(v.types);
		}
	}

	public class SysConstructor
	{
		private SysTypes arguments;
		private SystemObjectType type;
		private ConstructorInfo constructor;
		private string specialArgumentName;
		private int argumentCount;

		public SysConstructor(SystemObjectType type, ConstructorInfo constructor, SysTypes arguments, string specialArgumentName, int argumentCount)
		{
			this.type = type;
			this.constructor = constructor;
			this.arguments = arguments;
			this.specialArgumentName = specialArgumentName;
			this.argumentCount = argumentCount;
		}

		public SysTypes Arguments { get { return arguments; } }
		public string SpecialArgumentName { get { return specialArgumentName; } }

		/// <summary>
		/// Converts the script arguments first, then checks the special argument against
		/// specialArgumentName: it is required exactly when a name is set. When it is given, it
		/// goes before the converted arguments, so a constructor taking (special, int) receives
		/// [special, converted int]. The created object is wrapped as a SystemObject of this type.
		/// </summary>
		public SValue CreateInstance(Script script, object specialArgumentObject, params SValue[] args)
		{
			object[] objArgs = this.arguments.ConvertValues(script, args, argumentCount);

			if(specialArgumentObject == null && specialArgumentName != null)
			{
				throw new ArgumentException("The constructor of '" + type.Name + "' need a special argument object.");
			}
			else if(specialArgumentObject != null && specialArgumentName == null)
			{
				throw new ArgumentException("The constructor of '" + type.Name + "' does not need a special argument object.");
			}
			else if(specialArgumentObject != null)
			{
				object[] newObjArgs = new object[objArgs.Length + 1];
				newObjArgs[0] = specialArgumentObject;
				for(int i = 0; i < objArgs.Length; i++)
				{
					newObjArgs[i + 1] = objArgs[i];
				}
				objArgs = newObjArgs;
			}

			try
			{
				object resultObj = constructor.Invoke(objArgs);
				SystemObject resultSystemObject = new SystemObject(type, resultObj);
				return new SValue(script, resultSystemObject);
			}
			catch(Exception e)
			{
				// Reflection wraps exceptions thrown by the invoked code in another exception, so
				// the inner message is preferred when there is one.
				throw new DebuggerException(script.Interpreter.LastSyntax, e.InnerException != null ? e.InnerException.Message : e.Message);
			}
		}

		public string Description
		{
			get
			{
				StringBuilder result = new StringBuilder();
				result.Append(type.Type.SpaceName());
				result.Append("( ");
				result.Append(arguments.ToString());
				result.Append(");");
				return result.ToString();
			}
		}
		
		public override string ToString()
		{
			return this.Description;
		}
	}

	public class SysMethod
	{
		private string name;
		private SysTypes arguments;
		private SysType returnType;
		private MethodInfo method;
		private bool isExtend;
		private string specialArgumentName;
		private int argumentCount;

		public SysMethod(string name, MethodInfo method, SysTypes arguments, SysType returnType, string specialArgumentName, int argumentCount)
		{
			this.method = method;
			this.name = name;
			this.arguments = arguments;
			this.returnType = returnType;
			this.specialArgumentName = specialArgumentName;
			this.argumentCount = argumentCount;
		}

		public string Name { get { return name; } }
		public string SpecialArgumentName { get { return specialArgumentName; } }

		public SysTypes Arguments
		{
			get
			{
				// For an extend method, the first reflected parameter receives the target object,
				// so it is left out of the list shown to scripts: parameters [target, int, string]
				// appear as [int, string].
				if(isExtend && arguments.Types.Length > 0)
				{
					SType[] types = new SType[arguments.Types.Length - 1];
					for(int i = 0; i < types.Length; i++)
					{
						types[i] = arguments.Types[i + 1].Type;
					}
					return new SysTypes(types);
				}
				else
				{
					return arguments;
				}
			}
		}

		public int ArgumentCount { get { return argumentCount; } }
		public SysType ReturnType { get { return returnType; } }
		/// <summary>
		/// An extend method is static in reflection but is called on an object, so here it does not
		/// count as static.
		/// </summary>
		public bool IsStatic { get { return !isExtend && method.IsStatic; } }
		public bool IsExtend
		{
			get
			{
				return this.isExtend;
			}
			set
			{
				this.isExtend = value;
			}
		}

		public SValue CallStaticMethod(Script script, object specialArgumentObject, params SValue[] args)
		{
			// The checks reject instance methods, extend methods and a mismatched special argument
			// before any conversion takes place.
			try
			{
				if(!method.IsStatic)
				{
					throw new ArgumentException("The method calling '" + name + "' is not static method.");
				}
				else if(isExtend)
				{
					throw new ArgumentException("The method '" + name + "' calling should not be extend method.");
				}
				else if(specialArgumentObject == null && specialArgumentName != null)
				{
					throw new ArgumentException("The method '" + name + "' need a special argument object.");
				}
				else if(specialArgumentObject != null && specialArgumentName == null)
				{
					throw new ArgumentException("The method '" + name + "' does not need a special argument object.");
				}

				object resultObj;
				object[] actualArgs;
				// The method named _castTo converts all but its first parameter type instead of
				// padding up to argumentCount.
				if(name != "_castTo")
				{
					actualArgs = this.arguments.ConvertValues(script, args, argumentCount);
				}
				else
				{
					actualArgs = this.arguments.ConvertValuesExcludeFirst(script, args);
				}

				// As with constructors, a special argument object goes in front of the converted
				// arguments.
				if(specialArgumentObject != null)
				{
					object[] newActualArgs = new object[actualArgs.Length + 1];
					newActualArgs[0] = specialArgumentObject;
					for(int i = 0; i < actualArgs.Length; i++)
					{
						newActualArgs[i + 1] = actualArgs[i];
					}
					actualArgs = newActualArgs;
				}

				resultObj = method.Invoke(null, actualArgs);

				return new SValue(script, resultObj);
			}
			catch(Exception e)
			{
				throw new DebuggerException(e.InnerException, script.Interpreter.LastSyntax, e.InnerException != null ? e.InnerException.Message : e.Message);
			}
		}

		public SValue CallMethod(Script script, object obj, params SValue[] args)
		{
			try
			{
				object resultObj;
				// Static reflected methods are accepted here only as extend methods. For those,
				// obj is wrapped as an SValue and placed in front of args so it lines up with the
				// first reflected parameter before all values are converted. Instance methods need
				// a non-null obj and get only the converted args.
				if(method.IsStatic)
				{
					if(!isExtend)
					{
						throw new ArgumentException("The method '" + name + "' calling should be extend method.");
					}
					SValue[] v = new SValue[args.Length + 1];
					v[0] = new SValue(script, obj);
					for(int i = 0; i < args.Length; i++)
					{
						v[i + 1] = args[i];
					}
					resultObj = method.Invoke(null, this.arguments.ConvertValues(script, v, argumentCount));
				}
				else
				{
					if(obj == null)
					{
						throw new ArgumentException("The member method '" + name + "' calling need a 'this' object.");
					}
					resultObj = method.Invoke(obj, this.arguments.ConvertValues(script, args, argumentCount));
				}

				return new SValue(script, resultObj);
			}
			catch(Exception e)
			{
				throw new DebuggerException(e.InnerException, script.Interpreter.LastSyntax, e.InnerException != null ? e.InnerException.Message : e.Message);
			}
		}

		public string Description
		{
			get
			{
				StringBuilder result = new StringBuilder();
				// Uses the reflected flag, so an extend method also prints as static.
				if(method.IsStatic)
				{
					result.Append("static ");
				}
				result.Append(name);
				result.Append("( ");
				result.Append(arguments.ToString());
				result.Append(");");
				return result.ToString();
			}
		}

		public override string ToString()
		{
			return this.Description;
		}
	}

	public class SysProperty
	{
		private string name;
		private SysType type;
		private SysType indexType;
		private FieldInfo field;
		private PropertyInfo property;
		private bool isStatic;
		public SysProperty(string name, PropertyInfo property, SysType type, SysType indexType)
		{
			this.name = name;
			this.property = property;
			var m = property.GetGetMethod();
			// Whether the property is static is taken from its getter; a property without a getter
			// counts as non-static.
			this.isStatic = m == null ? false : m.IsStatic;
			this.field = null;
			this.type = type;
			this.indexType = indexType;
		}

		public SysProperty(string name, FieldInfo field, SysType type)
		{
			this.name = name;
			this.isStatic = true;
			this.field = field;
			this.property = null;
			this.type = type;
		}

		public string Name { get { return name; } }
		public SysType Type { get { return type; } }
		public bool IsStatic { get { return isStatic; } }
		public bool CanRead { get { return property.CanRead; } }
		public bool CanWrite { get { return property.CanWrite; } }
		public SysType IndexType { get { return indexType; } }

		public void SetValue(Script script, object obj, SValue arg, SValue index)
		{
			// With an object, the value is converted to the member's type and written to it,
			// through the indexer when an index is given; a property that cannot be written
			// throws. Without an object, the member is written statically. A field is written only
			// when no index is given.
			if(obj != null)
			{
				object resultObj = type.ConvertValue(script, arg);
				if(this.property != null)
				{
					if(this.property.CanWrite)
					{
						if(index != null)
						{
							this.property.SetValue(obj, resultObj, new object[] { this.indexType.ConvertValue(script, index) });
						}
						else
						{
							this.property.SetValue(obj, resultObj);
						}
					}
					else
					{
						throw new DebuggerException(script.Interpreter.LastSyntax, "This property '%s' can not be written.", name);
					}
				}
				else
				{
					if(index == null)
					{
						this.field.SetValue(obj, resultObj);
					}
				}
			}
			else if(this.property != null)
			{
				this.property.SetValue(null, type.ConvertValue(script, arg));
			}
			else
			{
				this.field.SetValue(null, type.ConvertValue(script, arg));
			}
		}

		public SValue GetValue(Script script, object obj, SValue index)
		{
			object resultObj;
			// With no field, the property is read from obj, passing the converted index for an
			// indexer; a property that cannot be read throws. A field is always read with a null
			// target, as for a static field.
			if(field == null)
			{
				resultObj = null;
				if(this.property != null)
				{
					if(this.property.CanRead)
					{
						if(index != null)
						{
							resultObj = this.property.GetValue(obj, new object[] { this.indexType.ConvertValue(script, index) });
						}
						else
						{
							resultObj = this.property.GetValue(obj);
						}
					}
					else
					{
						throw new DebuggerException(script.Interpreter.LastSyntax, "This property '%s' can not be read.", name);
					}
				}
				else
				{
					if(index == null)
					{
						resultObj = this.field.GetValue(obj);
					}
				}

				return new SValue(script, resultObj);
			}
			else
			{
				resultObj = this.field.GetValue(null);
				return new SValue(script, resultObj);
			}
		}
		public string Description
		{
			get
			{
				StringBuilder result = new StringBuilder();
				if(this.IsStatic)
				{
					result.Append("static ");
				}
				// Produces text such as "static T Item this[ I ]": the optional static marker,
				// then the type and the name, then the index type for an indexer.
				result.Append(this.type.ToString() + " " + this.name);
				if(this.property != null)
				{
					if(this.indexType != null)
					{
						result.Append(" this[ " + this.indexType.ToString() + " ]");
					}
					else
					{
						result.Append(this.name + "[];");
					}
				}
				return result.ToString();
			}
		}
		public override string ToString()
		{
			return this.Description;
		}
	}
}
