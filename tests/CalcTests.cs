/*
 * Checks the CalcMain expression evaluator and the SConsoleInput prompt rules built on it. Most
 * tests go through Calc, which turns a failure into "error: " plus the Error text so that results
 * and messages compare as strings. Functions added with AddFunctions and AddCallbackFunction are
 * registered on CalcMain itself and reach every instance. Assigned variables live in one instance,
 * so the assignment test reuses one calc.
 */
using CsCalcLib;
using cssys;
using SConsoleInput;
using Xunit;

/// <summary>
/// Public static decimal methods picked up by AddFunctions; a CalcException thrown inside one
/// becomes the calculation's error text.
/// </summary>
public static class CalcTestFunctions
{
	public static decimal twice(decimal x) => x * 2;
	public static decimal check(decimal x) => x < 0 ? throw new CalcException("negative value") : x;
}

public class CalcTests
{
	/// <summary>
	/// A null ResultString marks a failed calculation.
	/// </summary>
	static string Calc(string expression, CalcMain calc = null)
	{
		calc ??= new CalcMain();
		calc.Calculate(expression);
		return calc.ResultString ?? "error: " + calc.Error;
	}

	[Theory]
	[InlineData("1 + 2 * 3", "7")]
	[InlineData("(1 + 2) * 3", "9")]
	[InlineData("1 - 1.5", "-0.5")]
	[InlineData("10 / 4 - -1", "3.5")]
	[InlineData("7 % 3", "1")]
	[InlineData("6 & 3 | 8 ^ 1", "11")]
	[InlineData("1 << 4 >> 2", "4")]
	[InlineData("~0", "-1")]
	[InlineData("!0 + !5", "1")]
	[InlineData("2 ` 3 ` 2", "512")]
	[InlineData("2 ` -1", "0.5")]
	[InlineData("10 - 3 %", "9.97")]
	[InlineData("2024/1/5 + @3", "2024/1/8")]
	[InlineData("2024/1/31 + @1/0", "2024/2/29")]
	[InlineData("2024/1/10_12:00 - 2024/1/5", "@5_12:00:00")]
	[InlineData("@1:30 + @2", "@2_1:30:00")]
	public void Evaluates(string expression, string result)
	{
		Assert.Equal(result, Calc(expression));
	}

	[Fact]
	public void ErrorsAreReported()
	{
		Assert.StartsWith("error: Syntax error", Calc("1 +"));
		Assert.Equal("error: The variable 'nothing' is not defined.", Calc("nothing * 2"));
		Assert.Equal("error: The operator '*' can not be used for a date value.", Calc("2024/1/5 * 2"));
		// A date that does not exist, such as Feb 30, fails conversion instead of rolling over.
		Assert.Equal("error: A date value convert error.", Calc("2024/2/30"));
	}

	[Fact]
	public void FunctionsAndCallbacks()
	{
		// These registrations stay in place after this test; the call at the end removes the
		// callbacks, so sum fails afterwards.
		CalcMain.AddFunctions(typeof(CalcTestFunctions));
		CalcMain.AddCallbackFunction("sum", (name, args) => new SCValue(args.Sum(a => a.Decimal)));
		CalcMain.AddCallbackFunction("none", (name, args) => null);
		Assert.Equal("8", Calc("twice(1 + 3)"));
		Assert.Equal("6", Calc("sum(1, 2, 3)"));
		Assert.Equal("error: negative value", Calc("check(-1)"));
		Assert.Equal("error: The function 'none' returned no value.", Calc("none()"));
		// Functions are found by name and argument count, so twice with two arguments is
		// undefined.
		Assert.Equal("error: The function 'twice' with 2 arguments is not defined.", Calc("twice(1, 2)"));
		CalcMain.RemoveallCallbackFunctions();
		Assert.StartsWith("error:", Calc("sum(1)"));
	}

	[Fact]
	public void AssignmentGoesThroughTheCallbacksAndTheirVeto()
	{
		var calc = new CalcMain();
		Assert.Equal("error: Assigning variables is not enabled.", Calc("x = 2", calc));
		var seen = new List<string>();
		calc.EnableAssignVariables = true;
		// A false from OnAssigningVariables vetoes the assignment, which then never reaches
		// OnAssignedVariables; the constant PI is refused too.
		calc.OnAssigningVariables = (id, value) => id != "vetoed";
		calc.OnAssignedVariables = (id, value) => seen.Add($"{id}={value ?? "null"}");
		Assert.Equal("6", Calc("x = 2 * 3", calc));
		Assert.Equal("7", Calc("x + 1", calc));
		Assert.Equal("error: The variable 'vetoed' can not be assigned.", Calc("vetoed = 1", calc));
		Assert.Equal("error: The variable 'PI' can not be assigned.", Calc("PI = 3", calc));
		// An empty right side removes x: the result is its last value 6, the removal is reported
		// with null, and x is undefined afterwards.
		Assert.Equal("6", Calc("x =", calc));
		Assert.StartsWith("error:", Calc("x", calc));
		Assert.Equal(new[] { "x=6", "x=null" }, seen);
	}

	[Fact]
	public void SeparatesTokensAndReadsSpecialMulDiv()
	{
		// With SpecialMulDivChar, " multiplies and ' divides, so 4"3'2 is 4 × 3 ÷ 2 = 6, and 1/5
		// becomes a date token; without it 1/5 stays a division.
		var calc = new CalcMain() { SpecialMulDivChar = true };
		var tokens = calc.SeparateToken("6'3\"PI + 1/5 - 12:30 $");
		Assert.Equal(new[] { "Value:6", "Operation:'", "Value:3", "Operation:\"", "Id:PI", "Operation:+", "Date:1/5", "Operation:-", "Date:12:30", "Unknown:$" },
			tokens.Select(t => t.ToString()));
		Assert.Equal("12:30", new CalcMain.Token(tokens[8].ToSerialString()).token);
		Assert.Equal("6", Calc("4\"3'2", calc));
		Assert.Equal(new[] { "Value:1", "Operation:/", "Value:5" }, new CalcMain().SeparateToken("1/5").Select(t => t.ToString()));
	}

	[Fact]
	public void ResultConversions()
	{
		var calc = new CalcMain();
		// ResultLong truncates 2.5 to 2.
		Assert.Equal(2.5m, calc.Calculate("5 / 2"));
		Assert.Equal((2L, 2.5, 2.5m), (calc.ResultLong, calc.ResultDouble, calc.ResultDecimal));
		Assert.Equal(new DateTime(2024, 1, 5, 10, 30, 0), calc.Calculate("2024/1/5_10:30"));
		Assert.Equal(new DateTime(2024, 1, 5, 10, 30, 0), calc.ResultDateTime);
		Assert.Equal(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 15), calc.Calculate("#15"));
		// @3 alone stays a duration with no DateTime; passing true makes it a date three days from
		// now.
		Assert.Equal("@3", Calc("@3", calc));
		Assert.Null(calc.ResultDateTime);
		var fromNow = calc.Calculate("@3", true);
		Assert.Equal(DateTime.Now.Date.AddDays(3), ((DateTime)fromNow).Date);
		var value = new SCValue(new DateTime(2024, 1, 5));
		value.Value = 5L;
		Assert.Equal((CalcMain.Types.Decimal, 5m), (value.Type, value.Decimal));
	}

	[Fact]
	public void ConsoleInputRules()
	{
		var items = new SStringItems(new[] { "apple", "*bananaΨyellow", "blueberry" });
		// The * item is the default for empty input, and a prefix matches without case, so BL
		// picks blueberry. IsValid needs the whole item, and ToString hides the text after Ψ;
		// IsValid's second argument checks that text.
		Assert.Equal(1, items.GetSelectionIndex(""));
		Assert.Equal(2, items.GetSelectionIndex("BL"));
		Assert.True(items.IsValid("APPLE"));
		Assert.False(items.IsValid("app"));
		Assert.True(items.IsValid("banana", "yellow"));
		Assert.Equal("(apple/banana/blueberry)", items.ToString());

		var number = new SInputData(SInputData.InputType.Number, "n?");
		// Number input is valid only if it evaluates, and CalcResult keeps the result text.
		Assert.True(number.IsValid("1 + 2", null));
		Assert.Equal("3", number.CalcResult);
		Assert.False(number.IsValid("1 +", null));
		var date = new SInputData(SInputData.InputType.Date, "d?");
		Assert.True(date.IsValid("2024/1/5", null));
		Assert.False(date.IsValid("5 * 2", null));
		var yesNo = new SInputData(SInputData.InputType.YesNo, "ok? $$", SInputData.YesNo.ToArray());
		Assert.Equal("ok? (Yes/No)", yesNo.Message);
		Assert.True(yesNo.IsValid("no", null));
		var text = new SInputData("code?") { ValidateRegex = new System.Text.RegularExpressions.Regex("([a-z]+)-([0-9]+)") };
		// The regex must match the whole input; Matches holds the full match and then each group.
		Assert.True(text.IsValid("abc-12", null));
		Assert.Equal(new[] { "abc-12", "abc", "12" }, text.Matches);
		Assert.False(text.IsValid("abc-12x", null));
	}
}
