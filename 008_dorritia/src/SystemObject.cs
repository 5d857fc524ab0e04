/*
 * Wraps one .NET object together with its SystemObjectType, so script code can call the object's
 * instance methods, read and write its properties, enumerate it and convert it. Member lookups go
 * to the SystemObjectType tables, and the SysMethod or SysProperty found then runs with this
 * wrapped object as its target. A static member reached this way is rejected with a
 * DebuggerException. Other exceptions raised while invoking are rewrapped as DebuggerException,
 * using the inner exception's message when there is one. Equality and hashing follow the wrapped
 * object, not its type.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace dorritia
{
	public class SystemObject
	{
		public SystemObject(SystemObjectType systemObjectType, object obj)
		{
			this._object = obj;
			this._systemObjectType = systemObjectType;
		}

		public SystemObjectType SystemObjectType => this._systemObjectType;
		public string Name => this._systemObjectType.Name;
		public Type Type => this._systemObjectType.Type;
		public Object Object => this._object;
		public bool IsEnum => this._systemObjectType.IsEnum;

		/// <summary>
		/// An IEnumerable object gives a new enumerator on each call. An object that is itself an
		/// IEnumerator is returned as is, so every caller shares and advances one position.
		/// Anything else gives null.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			if (this._systemObjectType.HasEnumerator)
				return ((IEnumerable)this._object).GetEnumerator();
			else if(this._systemObjectType.IsEnumerator)
				return (IEnumerator)this._object;

			return null;
		}

		public SysConstructor GetConstructor(params SType[] argsTypes)
		{
			return this._systemObjectType.GetConstructor(argsTypes);

		}
		public SysMethod GetMethodWithParameters(string name, params SType[] argsTypes)
		{
			return this._systemObjectType.GetMethodWithParameters(name, argsTypes);
		}
		public SysProperty GetProperty(string name, SType indexType)
		{
			return this._systemObjectType.GetProperty(name, indexType);
		}

		/// <summary>
		/// The overload is chosen from the runtime script types of the arguments.
		/// GetMethodWithParameters falls back to a lookup by name alone, so a name that was never
		/// overloaded resolves whatever argument types are passed.
		/// </summary>
		public SValue CallMethod(Script script, string name, params SValue[] args)
		{
			SType[] argTypes = args.Select(v => v.Type).ToArray();
			var sysMethod = this._systemObjectType.GetMethodWithParameters(name, argTypes);

			SValue result;
			if (sysMethod != null)
			{
				if(sysMethod.IsStatic)
					throw new DebuggerException(script.Interpreter.LastSyntax, "Called function '%s' is not a instance member.", name);

				try
				{
					result = sysMethod.CallMethod(script, this._object, args);
				}
				catch (DebuggerException)
				{
					// A DebuggerException is rethrown unchanged; this includes the static-member
					// error above, which is raised inside the try.
					throw;
				}
				catch (Exception ex)
				{
					throw new DebuggerException(script.Interpreter.LastSyntax, "With calling system function '%s': '%s'.", name, (ex.InnerException ?? ex).Message);
				}
			}
			else
			{
				throw new DebuggerException(script.Interpreter.LastSyntax, "This object hash no member function named '%s' to call.", name);
			}

			return result;
		}

		/// <summary>
		/// A null index selects a plain property by name; a non-null index selects an indexer by
		/// the index value's type. If no property is found or it cannot be written, the call
		/// returns without doing anything or reporting an error.
		/// </summary>
		public void SetValue(Script script, string name, SValue arg, SValue index)
		{
			var sysProperty = this._systemObjectType.GetProperty(name, index?.Type);

			if (sysProperty != null && sysProperty.CanWrite)
			{
				try
				{
					if (sysProperty.IsStatic)
						throw new DebuggerException(script.Interpreter.LastSyntax, "Setting property '%s' is not an instance member.", name);

					sysProperty.SetValue(script, this._object, arg, index);
				}
				catch (DebuggerException)
				{
					throw;
				}
				catch (Exception ex)
				{
					throw new DebuggerException(script.Interpreter.LastSyntax, "With setting to system property '%s': '%s'.", name, (ex.InnerException ?? ex).Message);
				}
			}
		}

		/// <summary>
		/// Returns null when the property is missing or cannot be read, rather than throwing as
		/// CallMethod does for a missing method.
		/// </summary>
		public SValue GetValue(Script script, string name, SValue index)
		{
			var sysProperty = this._systemObjectType.GetProperty(name, index?.Type);

			SValue result;
			if (sysProperty != null && sysProperty.CanRead)
			{
				try
				{
					if (sysProperty.IsStatic)
						throw new DebuggerException(script.Interpreter.LastSyntax, "Reference property '%s' is not an instance member.", name);

					result = sysProperty.GetValue(script, this._object, index);
				}
				catch (DebuggerException)
				{
					throw;
				}
				catch (Exception ex)
				{
					throw new DebuggerException(script.Interpreter.LastSyntax, "With reference from system property '%s': '%s'.", name, (ex.InnerException ?? ex).Message);
				}
			}
			else
			{
				return null;
			}

			return result;
		}

		public SValue ConvertTo(Script script, SType type)
		{
			return this._systemObjectType.ConvertTo(script, this._object, type);
		}

		public override int GetHashCode() => this._object.GetHashCode();

		public override bool Equals(object obj)
		{
			var dest = obj as SystemObject;
			if (dest == null) return false;

			return this._object.Equals(dest._object);
		}

		public override string ToString()
		{
			return this._object.ToString();
		}



		protected object _object;
		protected SystemObjectType _systemObjectType;
	}


}
