/*
 * Evaluates rule comparisons with NCalc by splicing already-rendered literal text into an
 * expression string and turning the result into a bool. EvalBinary covers the plain comparison
 * operators. EvalIn supplies its own handler for the in function, which matches numerically when
 * both sides convert to double and otherwise by invariant-culture string.
 */
using System;
using System.Globalization;
using System.Linq;
using NCalc;

internal static class NCalcMini
{
    /// <summary>
    /// Builds a Boolean NCalc expression as `"{left} {op} {right}"` and evaluates
    /// it. Op is a NCalc-recognized comparison operator
    /// (`==`, `!=`, `&lt;`, `&gt;`, `&lt;=`, `&gt;=`).
    /// </summary>
    public static bool EvalBinary(string valueLiteral, string op, string judgeContent)
    {
        // Both operands are spliced in as raw text, so each must already be valid NCalc syntax.
        string expression = $"{valueLiteral} {op} {judgeContent}";
        return ToBool(new Expression(expression).Evaluate());
    }

    /// <summary>
    /// Membership check using the documented `in(target, v1, v2, ...)` syntax.
    /// `isNotIn` wraps with `not(...)`.
    /// </summary>
    public static bool EvalIn(string valueLiteral, string judgeContent, bool isNotIn)
    {
        string expression = isNotIn
            ? $"not(in({valueLiteral}, {judgeContent}))"
            : $"in({valueLiteral}, {judgeContent})";
        Expression e = new Expression(expression);
        e.EvaluateFunction += (name, args) =>
        {
            if (!name.Equals("in", StringComparison.OrdinalIgnoreCase)) return;
            object needle = args.Parameters.Evaluate(0);
            // Parameter 0 is the needle and parameters 1 to Count-1 are the haystack; for example,
            // in(3, 1, 3.0) matches on 3.0.
            object[] haystack = Enumerable.Range(1, args.Parameters.Count - 1).Select(args.Parameters.Evaluate).ToArray();
            args.Result = haystack.Any(x => EqualsValue(needle, x));
        };
        return ToBool(e.Evaluate());
    }

    private static bool ToBool(object v)
    {
        if (v is bool b) return b;
        // A null result counts as false.
        return v != null && Convert.ToBoolean(v, CultureInfo.InvariantCulture);
    }

    private static bool EqualsValue(object a, object b)
    {
        // Strings are IConvertible too, so '3' matches 3 here.
        if (TryToDouble(a, out double da) && TryToDouble(b, out double db))
        {
            return da == db;
        }

        string sa = Convert.ToString(a, CultureInfo.InvariantCulture);
        string sb = Convert.ToString(b, CultureInfo.InvariantCulture);
        return string.Equals(sa, sb, StringComparison.Ordinal);
    }

    private static bool TryToDouble(object v, out double d)
    {
        if (v is IConvertible)
        {
            try
            {
                // Conversion failures, such as non-numeric strings, are caught so the values fall
                // back to an ordinal string comparison.
                d = Convert.ToDouble(v, CultureInfo.InvariantCulture);
                return true;
            }
            catch { /* ignore */ }
        }
        d = 0;
        return false;
    }
}
