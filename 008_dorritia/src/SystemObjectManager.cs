/*
 * Keeps process-wide registries that link .NET types to script types and expose .NET classes,
 * methods and properties to scripts. The static constructor maps built-in types to NType and SType
 * pairs. SetSystemObjectTypes fills the class, method and property tables from a settings text,
 * then registers a few fixed classes and finally calls SType.RegisterSystemObjectTypes. Lookups
 * later read these static tables, and type lookups can add classes on demand. ConvertToNativeValue
 * uses the same type map to turn a script value into the .NET value that a parameter type needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Reflection;
using System.IO;
using System.Text.RegularExpressions;

using cssys;

namespace dorritia
{
	public static class SystemObjectManager
	{
		public static bool IsRecursiveAddingClasses { get; set; } = false;

		/// <summary>
		/// Maps each .NET type to the node that holds its NType and script type. AddClass adds
		/// entries for new classes.
		/// </summary>
		private static Dictionary<Type, NTypeNode> s_ntypes = new Dictionary<Type, NTypeNode>();
		/// <summary>
		/// Filled by "!" settings lines and checked only when a class is registered automatically
		/// through GetSystemObjectType(Type).
		/// </summary>
		private static HashSet<Type> s_ignoreTypes = new HashSet<Type>();

		private static Dictionary<string, SystemObjectType> _systemObjects = new Dictionary<string, SystemObjectType>();
		private static Dictionary<Type, SystemObjectType> _systemObjectsType = new Dictionary<Type, SystemObjectType>();
		/// <summary>
		/// Names with exactly one implementation. Once a second one appears, the name moves to the
		/// overload tables and is removed from here.
		/// </summary>
		private static Dictionary<string, SysMethod?> _systemMethods = new Dictionary<string, SysMethod?>();
		/// <summary>
		/// Overloads keyed by name plus argument types, built from Arguments.GetWithName.
		/// </summary>
		private static Dictionary<SysTypesWithName, SysMethod?> _systemMethodsWithType = new Dictionary<SysTypesWithName, SysMethod?>();
		/// <summary>
		/// Names that have entries in the overload table, so lookups know to search it.
		/// </summary>
		private static HashSet<string> _systemMethodWithTypeNames = new HashSet<string>();
		private static Dictionary<string, SysProperty> _systemProperties = new Dictionary<string, SysProperty>();

		private class ClassType
		{
			public Type classType;
			public Type? extendClassType = null;

			public ClassType(Type classType, Type? extendClassType = null)
			{
				this.classType = classType;
				this.extendClassType = extendClassType;
			}
		}

		/// <summary>
		/// Object and SValue map to RuntimeEvaluate, so their script type is decided at run time;
		/// the numeric types all map to Number.
		/// </summary>
		static SystemObjectManager()
		{
			s_ntypes[typeof(void)] = new(NType.Null, new SType(STypes.Null));
			s_ntypes[typeof(Object)] = new(NType.Object, new SType(STypes.RuntimeEvaluate));
			s_ntypes[typeof(SValue)] = new(NType.SValue, new SType(STypes.RuntimeEvaluate));
			s_ntypes[typeof(Boolean)] = new(NType.Bool, new SType(STypes.Bool));
			s_ntypes[typeof(SByte)] = new(NType.Int8, new SType(STypes.Number));
			s_ntypes[typeof(Byte)] = new(NType.UInt8, new SType(STypes.Number));
			s_ntypes[typeof(Int16)] = new(NType.Int16, new SType(STypes.Number));
			s_ntypes[typeof(UInt16)] = new(NType.UInt16, new SType(STypes.Number));
			s_ntypes[typeof(Int32)] = new(NType.Int32, new SType(STypes.Number));
			s_ntypes[typeof(UInt32)] = new(NType.UInt32, new SType(STypes.Number));
			s_ntypes[typeof(Int64)] = new(NType.Int64, new SType(STypes.Number));
			s_ntypes[typeof(UInt64)] = new(NType.UInt64, new SType(STypes.Number));
			s_ntypes[typeof(Single)] = new(NType.Float, new SType(STypes.Number));
			s_ntypes[typeof(Double)] = new(NType.Double, new SType(STypes.Number));
			s_ntypes[typeof(String)] = new(NType.String, new SType(STypes.String));
			s_ntypes[typeof(SFile)] = new(NType.Path, new SType(STypes.Path));
			s_ntypes[typeof(SFunction)] = new(NType.Function, new SType(STypes.Function));
			s_ntypes[typeof(List<SValue>)] = new(NType.List, new SType(STypes.Array));
			s_ntypes[typeof(List<string>)] = new(NType.StringList, new SType(STypes.Array));
			s_ntypes[typeof(List<object>)] = new(NType.ObjectList, new SType(STypes.Array));
			s_ntypes[typeof(Dictionary<SValue, SValue>)] = new(NType.Hash, new SType(STypes.Hash));
			s_ntypes[typeof(Dictionary<string, SValue>)] = new(NType.StringHash, new SType(STypes.Hash));
			s_ntypes[typeof(Dictionary<string, object>)] = new(NType.StringObjectHash, new SType(STypes.Hash));
			s_ntypes[typeof(Dictionary<string, string>)] = new(NType.StringStringHash, new SType(STypes.Hash));
			s_ntypes[typeof(Dictionary<object, object>)] = new(NType.ObjectObjectHash, new SType(STypes.Hash));
			s_ntypes[typeof(SValue[])] = new(NType.SValueArray, new SType(STypes.Array));
			s_ntypes[typeof(string[])] = new(NType.StringArray, new SType(STypes.Array));
			s_ntypes[typeof(object[])] = new(NType.ObjectArray, new SType(STypes.Array));
			s_ntypes[typeof(SValue[])] = new(NType.Array, new SType(STypes.Array));
			s_ntypes[typeof(Regex)] = new(NType.Regex, new SType(STypes.Regex));
		}

		public static void SetSystemObjectTypes(string? systemClassesSettingsFilePath = null)
		{
			// The settings are read first, so classes and methods they name are in place before
			// the fixed classes. AddClass returns at once for any class the settings already
			// added.
			ReadSystemClasses(systemClassesSettingsFilePath);
			AddClass(typeof(List<SValue>));
			AddClass(typeof(Dictionary<SValue, SValue>));
			AddClass(typeof(SysTypesWithName));
			// Called last, after every class from the settings and the fixed list has been added.
			SType.RegisterSystemObjectTypes();
		}

		/// <summary>
		/// Types missing from the map give NType.Null, the same as void.
		/// </summary>
		internal static NType GetNType(Type type)
		{
			if(s_ntypes.ContainsKey(type))
			{
				return s_ntypes[type].NType;
			}
			else
			{
				return NType.Null;
			}
		}

		/// <summary>
		/// Picks the conversion from the NType registered for the target type; types not in the map
		/// throw a DebuggerException.
		/// </summary>
		internal static object? ConvertToNativeValue(Script script, SValue v, Type ntype)
		{
			if(s_ntypes.ContainsKey(ntype))
			{
				var t = s_ntypes[ntype];
				var nt = t.NType;
				switch(nt)
				{
				case NType.Null:
					return v.Value;
				case NType.Object:
					{
						var o = v.Value;
						// System objects are unwrapped, so the native side receives the wrapped
						// .NET instance rather than the script wrapper.
						if(o is SystemObject)
						{
							return ((SystemObject)o).Object;
						}
						return v.Value;
					}
				case NType.SValue:
					return v;
				case NType.Bool:
					return v.Bool;
				case NType.Int8:
					// Integer targets narrow v.Integer with a plain cast; for example, 300
					// converted to Byte gives 44 in an unchecked context.
					return (SByte)v.Integer;
				case NType.UInt8:
					return (Byte)v.Integer;
				case NType.Int16:
					return (Int16)v.Integer;
				case NType.UInt16:
					return (UInt16)v.Integer;
				case NType.Int32:
					return (Int32)v.Integer;
				case NType.UInt32:
					return (UInt32)v.Integer;
				case NType.Int64:
					return v.Integer;
				case NType.UInt64:
					return (UInt64)v.Integer;
				case NType.Float:
					return (Single)v.Number;
				case NType.Double:
					return v.Number;
				case NType.String:
					return v.String;
				case NType.Function:
					return v.Function;
				case NType.Path:
					return v.Path;
				case NType.Regex:
					return v.Regex;
				case NType.Array:
					// Array and List targets differ. Array builds a new array from v.Array, while
					// List hands over what v.Array returns without building a new list.
					return v.Array.ToArray();
				case NType.SValueArray:
					{
						var al = v.Array;
						var va = new SValue[al.Count];
						var i = 0;
						foreach(var av in al)
						{
							va[i] = av;
							++i;
						}
						return va;
					}
				case NType.ObjectArray:
					{
						var al = v.Array;
						var oa = new Object[al.Count];
						var i = 0;
						foreach(var av in al)
						{
							oa[i] = av.Value;
							++i;
						}
						return oa;
					}
				case NType.StringArray:
					{
						var al = v.Array;
						var sa = new string[al.Count];
						var i = 0;
						foreach(var av in al)
						{
							sa[i] = av.String;
							++i;
						}
						return sa;
					}
				case NType.List:
					return v.Array;
				case NType.ObjectList:
					{
						var al = v.Array;
						var ol = new List<object>();
						var i = 0;
						foreach(var av in al)
						{
							ol.Add(av.Value);
							++i;
						}
						return ol;
					}
				case NType.StringList:
					{
						var al = v.Array;
						var sl = new List<string>();
						var i = 0;
						foreach(var av in al)
						{
							sl.Add(av.String);
							++i;
						}
						return sl;
					}
				case NType.Hash:
					return v.Hash;
				case NType.StringHash:
					{
						var ah = v.Hash;
						var sh = new Dictionary<string, SValue>();
						var i = 0;
						foreach(var kv in ah)
						{
							// Keys are converted with String, so two script keys with the same
							// string form make Dictionary.Add throw ArgumentException.
							sh.Add(kv.Key.String, kv.Value);
							++i;
						}
						return sh;
					}
				case NType.StringObjectHash:
					{
						var ah = v.Hash;
						var oh = new Dictionary<string, object>();
						var i = 0;
						foreach(var kv in ah)
						{
							oh.Add(kv.Key.String, kv.Value.Value);
							++i;
						}
						return oh;
					}
				case NType.StringStringHash:
					{
						var ah = v.Hash;
						var sh = new Dictionary<string, string>();
						var i = 0;
						foreach(var kv in ah)
						{
							sh.Add(kv.Key.String, kv.Value.String);
							++i;
						}
						return sh;
					}
				case NType.ObjectObjectHash:
					{
						var ah = v.Hash;
						var oh = new Dictionary<object, object>();
						var i = 0;
						foreach(var kv in ah)
						{
							oh.Add(kv.Key.Value, kv.Value.Value);
							++i;
						}
						return oh;
					}
				case NType.SystemObject:
					{
						var so = v.SystemObject;
						if(so != null)
						{
							var o = so.Object;
							// The wrapped object must be an instance of the registered type or a
							// type assignable to it; otherwise the error names both types.
							if(t.Type.IsAssignableFrom(o.GetType()))
							{
								return o;
							}
							else
							{
								throw new DebuggerException(script.Interpreter.LastSyntax,
									"A value type '%s' can not convert to type '%s'.",
									o.GetType().FullName, t.Type.FullName);
							}
						}
						else
						{
							throw new DebuggerException(script.Interpreter.LastSyntax,
								"A script type '%s' can not convert to type '%s'.",
								v.Type.ToString(), t.Type.FullName);
						}
					}
				}
				// Reached when the registered NType has no case above.
				throw new DebuggerException(script.Interpreter.LastSyntax,
					"An invalide type '%s' is convert error!",
					ntype.FullName);
			}
			else
			{
				throw new DebuggerException(script.Interpreter.LastSyntax,
					"An invalide type '%s' is convert error!",
					ntype.FullName);
			}
		}

		/// <summary>
		/// Registers a class under both its script name and its Type and returns the new entry. It
		/// returns null when the type was already added or when Setup fails.
		/// </summary>
		public static SystemObjectType? AddClass(Type classType, Type? extendClassType = null)
		{
			if(_systemObjectsType.ContainsKey(classType))
			{
				// A repeat call returns null, not the existing entry, so a null here does not
				// always mean failure.
				return null;
			}
			var sot = new SystemObjectType(classType);
			_systemObjects[sot.Name] = sot;
			_systemObjectsType[classType] = sot;
			// The type map entry stays even when Setup fails below; only the name and type tables
			// are rolled back.
			if(!s_ntypes.ContainsKey(classType))
			{
				s_ntypes[classType] = new NTypeNode(classType);
			}
			if(sot.Setup(extendClassType))
			{
				return sot;
			}
			// A failed Setup removes the class from both lookup tables.
			_systemObjects.Remove(sot.Name);
			_systemObjectsType.Remove(classType);
			return null;
		}

		/// <summary>
		/// Merges the methods and properties of one methods class into the global tables and
		/// returns that class, or null when its Setup fails.
		/// </summary>
		public static SystemMethods? AddMethods(Type classType)
		{
			var sm = new SystemMethods(classType);
			if(sm.Setup())
			{
				var removes = new List<string>();
				foreach(var m in sm.Methods)
				{
					var mn = m.Key;
					// A name that earlier classes overloaded already goes to the overload table.
					if(!_systemMethods.ContainsKey(mn) && !_systemMethodWithTypeNames.Contains(mn))
					{
						// 登録されていない場合（まだ一つも実装がない場合）
						_systemMethods[mn] = m.Value;
					}
					else
					{
						// Example: class A defines "open", which goes to _systemMethods. Class B
						// also defines "open", so A's and B's versions are filed under their
						// signatures, the name goes into the overload set and it leaves
						// _systemMethods. A third class's "open" then goes straight to the
						// overload table.
						var om = _systemMethods.GetValueOrDefault(mn);
						if(om != null)
						{
							_systemMethodsWithType[om.Arguments.GetWithName(mn)] = om;
							_systemMethodsWithType[m.Value.Arguments.GetWithName(mn)] = m.Value;
							_systemMethodWithTypeNames.Add(mn);
							_systemMethods[mn] = null;
							removes.Add(mn);
						}
						else
						{
							// A signature that is already present is overwritten here, whereas the
							// loop over MethodsWithType below throws for the same case.
							_systemMethodsWithType[m.Value.Arguments.GetWithName(mn)] = m.Value;
							_systemMethodWithTypeNames.Add(mn);
						}
					}
				}
				foreach(var r in removes)
				{
					_systemMethods.Remove(r);
				}
				foreach(var m in sm.MethodsWithType)
				{
					var mn = m.Key;
					// A method declared with explicit argument types must not repeat a name and
					// signature that is already registered.
					if(!_systemMethodsWithType.ContainsKey(mn))
					{
						// 登録されていない場合（まだ一つも実装がない場合）
						_systemMethodsWithType[mn] = m.Value;
						_systemMethodWithTypeNames.Add(mn.Name);
					}
					else
					{
						throw new InvalidOperationException("System methods is multiple define, and hide this method '" + m.Key.Name + "'.");
					}
				}
				foreach(var m in sm.Properties)
				{
					// A property name registered by a later class replaces the earlier one.
					_systemProperties[m.Key] = m.Value;
				}
				return sm;
			}
			else
			{
				return null;
			}
		}

		internal static SystemObjectType? GetSystemObjectType(string name)
		{
			if(_systemObjects.ContainsKey(name))
			{
				return _systemObjects[name];
			}
			// An unknown name is resolved with Type.GetType, which needs an assembly-qualified
			// name for types outside the calling assembly and the core library. A type that is
			// already registered under a different name gives null, because AddClass returns null
			// for it.
			var type = Type.GetType(name);
			if(type == null)
			{
				return null;
			}
			return AddClass(type);
		}

		internal static SystemObjectType? GetSystemObjectType(Type type)
		{
			if(_systemObjectsType.ContainsKey(type))
			{
				return _systemObjectsType[type];
			}
			else if(IsRecursiveAddingClasses)
			{
				// Automatic registration skips arrays, generic types, types without a full name
				// and types listed with "!".
				if(!type.IsArray && !type.IsGenericType && type.FullName != null 
				&& !s_ignoreTypes.Contains(type))
				{
					return AddClass(type);	// 自動追加
				}
			}
			return null;
		}

		/// <summary>
		/// Returns a single SysMethod for a name that is not overloaded, or a dictionary of that
		/// name's overloads keyed by signature. It returns null when neither exists, so callers
		/// must check which kind they got.
		/// </summary>
		internal static Object? GetSystemFunction(string name)
		{
			if(_systemMethods.ContainsKey(name))
			{
				return _systemMethods[name];
			}
			else if(_systemMethodWithTypeNames.Contains(name))
			{
				var l = new Dictionary<SysTypesWithName, SysMethod?>();
				// The whole overload table is scanned and filtered by name each time this is
				// called.
				foreach(var kv in _systemMethodsWithType)
				{
					if(kv.Key.Name == name)
					{
						l[kv.Key] = kv.Value;
					}
				}
				if(l.Count > 0)
				{
					return l;
				}
				else
				{
					return null;
				}
			}
			return null;
		}

		internal static SysProperty? GetSystemProperty(string name)
		{
			if(_systemProperties.ContainsKey(name))
			{
				return _systemProperties[name];
			}
			else
			{
				return null;
			}
		}

		internal static bool HasSystemObjectType(string name)
		{
			return _systemObjects.ContainsKey(name);
		}

		internal static SystemObject? GetSystemObject(Object value)
		{
			// Only the exact runtime type is looked up, so an instance of a subclass of a
			// registered class gives null.
			var type = value.GetType();
			if(_systemObjectsType.ContainsKey(type))
			{
				return new SystemObject(_systemObjectsType[type], value);
			}
			else
			{
				return null;
			}
		}

		private static void ReadSystemClasses(string? systemClassesSettingsFilePath)
		{
			string? text;

			if(systemClassesSettingsFilePath == null)
			{
				text = Resource.ReadTextResource("resources/system_classes.txt", "UTF-8", typeof(SystemObjectManager));
			}
			else
			{
				text = SFiles.ReadTextFile(systemClassesSettingsFilePath);
				if(text == null)
				{
					// A settings file that cannot be read falls back to the embedded default
					// resource.
					Console.Error.WriteLine("The system classes settings file '" + systemClassesSettingsFilePath + "' is not found, so use default settings.");
					ReadSystemClasses(null);
					return;
				}
			}
			// Splitting on both CR and LF leaves empty pieces for CRLF endings, and those pieces
			// are dropped along with blank lines.
			var lines = text.Split(new char[]{'\r', '\n'}).Select(line => (line.Trim())).Where(line => line.Length > 0);
			foreach(var line in lines)
			{
				var parts = Regex.Split(line, @"[ \t]+").Select(part => (part.Trim())).Where(part => part.Length > 0).ToArray();
				// Comment lines start with '#' after trimming. Lines with more than two fields are
				// skipped without a message.
				if(parts.Length == 0 || parts.Length > 2 || parts[0][0] == '#')
				{
					continue;
				}
				switch(parts[0][0])
				{
				case '@':
				{
					// Command names are lower-cased, so "@Recursive" works; any other command
					// stops reading with an ArgumentException.
					var command = parts[0].Substring(1).ToLower();
					if(command == "recursive")
					{
						if(parts.Length > 1)
						{
							var arg = parts[1].ToLower();
							switch(arg)
							{
							case "0":
							case "false":
								IsRecursiveAddingClasses = false;
								break;
							case "1":
							case "true":
								IsRecursiveAddingClasses = true;
								break;
							default:
								throw new ArgumentException("The command 'recursive' argument '" + arg + "' is invalid.");
							}
						}
						else
						{
							throw new ArgumentException("The command 'recursive' argument count is invalid.");
						}
					}
					else
					{
						throw new ArgumentException("The command '" + command + "' is invalid.");
					}
				}
					break;
				case '!':
				{
					// Only automatic registration checks this set, so a type that is both ignored
					// and listed as a class later is still added.
					var ignoreClassName = parts[0].Substring(1);
					var type = GetTypeFromClassName(ignoreClassName);
					if(type != null)
					{
						if(!s_ignoreTypes.Contains(type))
						{
							s_ignoreTypes.Add(type);
						}
						else
						{
							continue;
						}
					}
					else
					{
						Console.Error.WriteLine("The ignore type '" + ignoreClassName + "' is invalid.");
					}
				}
					break;
				case '%':
				{
					var methodsClassName = parts[0].Substring(1);
					var type = GetTypeFromClassName(methodsClassName);
					if(type != null)
					{
						// The result is not checked; a methods class whose Setup fails adds
						// nothing.
						AddMethods(type);
					}
					else
					{
						Console.Error.WriteLine("The methods type '" + methodsClassName + "' is invalid.");
					}
				}
					break;
				default:
				{
					var friendlyClassName = parts[0];
					var type = GetTypeFromClassName(friendlyClassName);
					if(type != null)
					{
						if(parts.Length == 1)
						{
							AddClass(type);
						}
						else
						{
							// The extend type is resolved only with Type.GetType, not with the
							// assembly scan, and an unresolved one throws, while an unresolved
							// main type only prints a message.
							var extendType = Type.GetType(parts[1]);
							if(extendType == null)
							{
								throw new ArgumentException($"The extend type '{parts[1]}' is invalid.");
							}
							AddClass(type, extendType);
						}
					}
					else
					{
						Console.Error.WriteLine("The type '" + friendlyClassName + "' is invalid.");
					}
				}
					break;
				}
			}
		}

		internal static Type? GetTypeFromClassName(string className)
		{
			// Type.GetType is tried first. Otherwise the types of every loaded assembly are
			// compared by full name and the first match wins, so assemblies that are not yet
			// loaded are not searched.
			var type = Type.GetType(className);
			if(type != null)
			{
				return type;
			}
			else
			{
				var allAssemblies = AppDomain.CurrentDomain.GetAssemblies();
			    foreach (var asm in allAssemblies)
			    {
			        var types = asm.GetTypes();
			        foreach (var t in types)
			        {
			            if (t.FullName == className)
						{
			                return t;
						}
			        }
			    }
			}
			return null;
		}
	}
}
