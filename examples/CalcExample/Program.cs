// Evaluates each argument with CalcMain and prints its ResultString, or its Error.
using System;
using CsCalcLib;

var calc = new CalcMain();
foreach (var expression in args)
{
	calc.Calculate(expression);
	Console.WriteLine($"{expression} => {calc.ResultString ?? "error: " + calc.Error}");
}
