/*
 * Keeps one shared list of functions the calculator can call by name: public static methods
 * gathered by reflection from a type, and named callback delegates. Each reflected method is
 * checked once when it is wrapped, recording its parameter and return kinds and whether it takes a
 * leading CalcMain. GetFunction picks an entry by lowered name and argument count. Call converts
 * each SCValue argument to the method's parameter type, invokes the method and turns the result
 * back into an SCValue, reporting any exception through CalcMain.OutError and returning null.
 */
using System.Reflection;
using cssys;
using static CsCalcLib.SystemFunctions;

namespace CsCalcLib;

public static class SystemFunctions
{

    /// <summary>
    /// Shared by every caller; entries are found by scanning in order, so the first match wins.
    /// </summary>
    private static List<Function> _functions = new();

    public class Function
    {
        public enum Types { UShort, UInt, ULong, Short, Int, Long, Float, Double, Decimal, Date, DateTime }

        /// <summary>
        /// _method is set for reflected functions and null for callbacks, and this choice drives
        /// Name, ArgumentCount and Call.
        /// </summary>
        protected MethodInfo? _method;

        protected Func<string, SCValue[], SCValue?>? _function;
        protected string? _name;

        /// <summary>
        /// True when the method's first parameter is CalcMain; Call passes that parameter itself,
        /// and it is not counted in _argumentTypes.
        /// </summary>
        protected bool _needsCalcMain;
        protected Types[] _argumentTypes;
        protected Types _returnType;

        /// <summary>
        /// The supported parameter and return types; Setup refuses any other type.
        /// </summary>
        protected static Dictionary<Type, Types> s_types = new() { { typeof(ushort), Types.UShort }, { typeof(uint), Types.UInt },
			{ typeof(ulong), Types.ULong }, { typeof(short), Types.Short }, { typeof(int), Types.Int },
			{ typeof(long), Types.Long }, { typeof(float), Types.Float }, { typeof(double), Types.Double },
			{ typeof(decimal), Types.Decimal }, { typeof(SDate), Types.Date }, { typeof(DateTime), Types.DateTime }};

        public Function(MethodInfo method)
		{
			_method = method;
            Setup();
        }

        public Function(string name, Func<string, SCValue[], SCValue?> function)
        {
            _function = function;
            _name = name;
            _method = null;
        }

        public string Name => _method is not null ? _method.Name : _name;

        /// <summary>
        /// -1 marks a callback, which GetFunction matches for any argument count and
        /// RemoveallCallbackFunctions removes.
        /// </summary>
        public int ArgumentCount => _method is not null ? _argumentTypes.Length : -1;

        public Types[] ArgumentTypes => _argumentTypes;

        public SCValue? Call(CalcMain mainCalc, params SCValue[] arguments)
        {
			// Callbacks receive the name and the raw argument array without conversion.
			if (_method is null) return _function(_name, arguments);

			int a = 0;
			// For example, a method taking (CalcMain, decimal, int) gets 3 slots, with CalcMain at
			// index 0 and the two converted arguments after it.
			object[] values  = new object[_argumentTypes.Length + (_needsCalcMain ? 1 : 0)];
			if (_needsCalcMain)
				values[a++] = mainCalc;
			for(int i=0;i < _argumentTypes.Length;i++)
				values[a++] = ConvertArgumentValue(_argumentTypes[i], arguments[i]);
            try
            {
                // The static method is invoked with no target, and its result is converted by the
                // return kind recorded in Setup.
                return ConvertReturnValue(_returnType, _method.Invoke(null, values));
            }
			catch(Exception ex)
			{
                // Reflection wraps the method's exception in a TargetInvocationException, so the
                // inner exception holds the real error; a CalcException's message is shown as is.
                if(ex.InnerException is CalcException)
                    mainCalc.OutError(ex.InnerException.Message);
				else
					mainCalc.OutError($"When the function '{_method.Name}' called, An exception '{ex.InnerException.Message}' is occurred .");
				return null;
            }
        }

        /// <summary>
        /// Integer kinds all go through the Long getter, so fractions are truncated and decimals
        /// beyond the long range become 0 before the narrowing cast.
        /// </summary>
        protected static object? ConvertArgumentValue(Types type, SCValue value)
        {
			switch(type)
			{
				case Types.UShort:
					return (ushort)value.Long;
				case Types.UInt:
					return (uint)value.Long;
				case Types.ULong:
					return (ulong)value.Long;
                case Types.Short:
                    return (short)value.Long;
                case Types.Int:
                    return (int)value.Long;
                case Types.Long:
					return value.Long;
				case Types.Float:
					return (float)value.Decimal;
				case Types.Double:
					return (double)value.Decimal;
				case Types.Decimal:
					return value.Decimal;
				case Types.Date:
					return value.Date;
				case Types.DateTime:
					return value.Date.Date;
			}
			return null;
        }

        internal static SCValue? ConvertReturnValue(object value)
        {
            // The kind is chosen from the runtime type; null or an unsupported type gives null.
            Type type = value?.GetType();
            if (type != null && s_types.ContainsKey(type))
                return ConvertReturnValue(s_types[type], value);
            return null;
        }

        /// <summary>
        /// Integers are widened to long and floats to double so the SCValue setter accepts them;
        /// doubles then pass through its Rounding.
        /// </summary>
        protected static SCValue? ConvertReturnValue(Types type, object value)
        {
            switch (type)
            {
                case Types.UShort:
                    return new((long)(ushort)value);
                case Types.UInt:
                    return new((long)(uint)value);
                case Types.ULong:
                    return new((long)(ulong)value);
                case Types.Short:
                    return new((long)(short)value);
                case Types.Int:
                    return new((long)(int)value);
                case Types.Long:
                    return new((long)value);
                case Types.Float:
                    return new((double)(float)value);
                case Types.Double:
                    return new((double)value);
                case Types.Decimal:
                    return new((decimal)value);
                case Types.Date:
                    return new((SDate)value);
                case Types.DateTime:
                    return new(new SDate((DateTime)value));
            }
			return null;
        }

		protected void Setup()
		{
            ParameterInfo[] parameters = _method.GetParameters();
			List<Types> types = new();
            int l = 0;

			foreach(ParameterInfo p in parameters)
			{
				// CalcMain is accepted only as the very first parameter; in any later position it
				// is rejected like any other unsupported type.
				if(l == 0 && p.ParameterType == typeof(CalcMain))
					_needsCalcMain = true;
				else
				{
					if (s_types.ContainsKey(p.ParameterType))
						types.Add(s_types[p.ParameterType]);
					else
						throw new ArgumentException($"The method '{_method.Name}' parameter {l + 1} type '{p.ParameterType.FullName}' is illegal.");
				}
				// l is zero-based, so the error message above adds 1 to report positions starting
				// from 1.
				l++;
			}

            if (!s_types.ContainsKey(_method.ReturnType))
                throw new ArgumentException($"The method '{_method.Name}' return type '{_method.ReturnType.Name}' is illegal.");

            _argumentTypes = types.ToArray();
            _returnType = s_types[_method.ReturnType];
        }
    }

	public static List<Function> Functions => _functions;

	/// <summary>
	/// Every public static method is wrapped. One with an unsupported signature throws from Setup
	/// and stops the loop, leaving the methods already added in the list.
	/// </summary>
	public static void AddFunctions(Type type)
    {
        foreach (MethodInfo m in new SType(type).EnumMethods(false, false))
        {
            if (m.IsStatic && m.IsPublic)
            {
                _functions.Add(new(m));
            }
        }
    }

    public static void RemoveallCallbackFunctions()
    {
        for (int i = 0; i < _functions.Count; i++)
        {
            if (_functions[i].ArgumentCount < 0)
            {
                _functions.RemoveAt(i);
                // Stepping back makes sure the element that shifted into slot i is also checked.
                i--;
            }
        }
    }

    /// <summary>
    /// An existing entry with exactly this name, reflected or callback, is replaced in place;
    /// otherwise the callback is appended.
    /// </summary>
    public static void AddCallbackFunction(string name, Func<string, SCValue[], SCValue?> function)
    {
        int pos = 0, fpos = -1;

        foreach (Function f in _functions)
        {
            if (f.Name == name)
            {
                fpos = pos;
                break;
            }
            pos++;
        }

        if (fpos < 0)
            _functions.Add(new(name, function));
        else
            _functions[fpos] = new(name, function);
    }

    public static Function? GetFunction(string name, int argumentCount)
    {
        // Only the requested name is lowercased before the exact comparison with each stored Name.
        name = name.ToLower();
        foreach (Function f in _functions)
            if (f.Name == name && ((f.ArgumentCount >= 0 && f.ArgumentCount == argumentCount) || f.ArgumentCount < 0))
                return f;
        return null;
    }
}
