// Stand-in for the host program's evaluator (SMath.Math.Computation): it computes the postfix
// term lists that the plug-in builds, and hands function names it does not know to the
// registered plug-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using MathNet.Numerics;
using SMath.Manager;
using SMath.Math.Numeric;

namespace SMath.Math
{
    // The host's store of worksheet definitions; this host keeps none, so every store is empty.
    public class Store
    {
    }

    public static class Computation
    {
        private static readonly List<IPlugin> Plugins = new List<IPlugin>();

        // A name that is neither a number, a constant, a bound iterator nor a known function.
        private class UnknownException : MathException
        {
            public UnknownException(string name) : base(Errors.EvaluationError, "Undefined: " + name)
            {
            }
        }

        public static void Register(IPlugin plugin)
        {
            Plugins.Add(plugin);
        }

        // Evaluates what it can; where unknown names remain, the input comes back as it is.
        public static Term[] Preprocessing(Term[] terms, ref Store store)
        {
            Entry entry = Entry.Create(terms);
            try
            {
                return Evaluate(entry, store, new Dictionary<string, Complex>()).ToTerms();
            }
            catch (UnknownException)
            {
                return entry.ToTerms().ToArray();
            }
        }

        public static TNumber NumericCalculation(Term[] terms, ref Store store)
        {
            return NumericCalculation(Entry.Create(terms), store);
        }

        public static TNumber NumericCalculation(Entry entry, Store store)
        {
            return new TNumber(Evaluate(entry, store, new Dictionary<string, Complex>()));
        }

        private static TValue Evaluate(Entry entry, Store store, Dictionary<string, Complex> bound)
        {
            if (entry.ArgsCount == 0)
            {
                return new TValue(Leaf(entry.Text, bound));
            }
            List<Entry> items = entry.Items;
            Func<int, TValue> arg = k => Evaluate(items[k], store, bound);
            Func<int, Complex> number = k => Scalar(arg(k));
            string text = entry.Text;
            switch (entry.ArgsCount == 2 || entry.ArgsCount == 1 && (text == "-" || text == "!") ? text : "")
            {
                case "+": case "-": case "*": case "/": case "^": case "<": case ">": case "≤": case "≥": case "≡": case "&": case "|": case "!":
                    if (entry.ArgsCount == 1)
                    {
                        return Map(arg(0), text == "-" ? (Func<Complex, Complex>)(z => -z) : z => Gamma(z + 1));
                    }
                    return Combine(text, arg(0), arg(1));
            }
            switch (text)
            {
                case Functions.Mat:
                    int n = entry.ArgsCount - 2;
                    int rows = (int)number(n).Real, cols = (int)number(n + 1).Real;
                    if (rows * cols != n)
                    {
                        throw new MathException(Errors.Dimension);
                    }
                    return new TValue(rows, cols, Enumerable.Range(0, n).Select(number).ToArray());
                case Functions.Augment:
                    TValue left = AsMatrix(arg(0)), right = AsMatrix(arg(1));
                    if (left.Rows != right.Rows)
                    {
                        throw new MathException(Errors.Dimension);
                    }
                    return new TValue(left.Rows, left.Cols + right.Cols, Enumerable.Range(0, left.Rows)
                        .SelectMany(r => left.Elements.Skip(r * left.Cols).Take(left.Cols).Concat(right.Elements.Skip(r * right.Cols).Take(right.Cols))).ToArray());
                case Functions.El:
                    TValue vector = arg(0);
                    int index = (int)number(1).Real;
                    if (index < 1 || index > vector.Elements.Length)
                    {
                        throw new MathException(Errors.Dimension);
                    }
                    return new TValue(vector.Elements[index - 1]);
                case Functions.Eval:
                    return arg(0);
                case Functions.If:
                    return number(0) != Complex.Zero ? arg(1) : arg(2);
                case Functions.Sum:
                    string name = items[1].Text;
                    double last = number(3).Real;
                    TValue total = new TValue(Complex.Zero);
                    for (double i = number(2).Real; i <= last; i++)
                    {
                        Dictionary<string, Complex> inner = new Dictionary<string, Complex>(bound);
                        inner[name] = i;
                        total = Combine("+", total, Evaluate(items[0], store, inner));
                    }
                    return total;
                case Functions.Range:
                    int from = (int)number(0).Real, to = (int)number(1).Real;
                    return new TValue(to - from + 1, 1, Enumerable.Range(from, to - from + 1).Select(i => (Complex)i).ToArray());
                case Functions.Linterp:
                    return new TValue(Linterp(arg(0).Elements, arg(1).Elements, number(2).Real));
                case Functions.Length:
                    TValue matrix = arg(0);
                    if (!matrix.IsMatrix)
                    {
                        throw new MathException(Errors.Dimension);
                    }
                    return new TValue(matrix.Elements.Length);
                case Functions.Log:
                    return Combine("/", Map(arg(0), Complex.Log), Map(arg(1), Complex.Log));
                case Functions.Trunc:
                    return Map(arg(0), z => new Complex(System.Math.Truncate(z.Real), System.Math.Truncate(z.Imaginary)));
                case Functions.Abs:
                    return Map(arg(0), z => z.Magnitude);
                case Functions.Exp:
                    return Map(arg(0), z => z.Imaginary == 0 ? System.Math.Exp(z.Real) : Complex.Exp(z));
                case Functions.Ln:
                    return Map(arg(0), z => z.Imaginary == 0 && z.Real >= 0 ? System.Math.Log(z.Real) : Complex.Log(z));
                case Functions.Sqrt:
                    return Map(arg(0), z => z.Imaginary == 0 && z.Real >= 0 ? System.Math.Sqrt(z.Real) : Complex.Sqrt(z));
                case Functions.Sign:
                    return Map(arg(0), z => System.Math.Sign(z.Real));
                case Functions.Tg:
                    return Map(arg(0), z => z.Imaginary == 0 ? System.Math.Tan(z.Real) : Complex.Tan(z));
                case Functions.Gamma:
                    return Map(arg(0), Gamma);
            }
            return Plugin(entry, store, bound);
        }

        // A function name the evaluator does not know goes to the first plug-in that supports it,
        // with the postfix list of each argument.
        private static TValue Plugin(Entry entry, Store store, Dictionary<string, Complex> bound)
        {
            Term root = new Term(entry.Text, entry.Type, entry.ArgsCount);
            foreach (IPlugin plugin in Plugins)
            {
                if (plugin.IsSupport(root))
                {
                    Dictionary<string, Term[]> values = bound.ToDictionary(pair => pair.Key, pair => new TValue(pair.Value).ToTerms());
                    Term[][] args = entry.Items.Select(item => item.ToTerms(values).ToArray()).ToArray();
                    Term[] result = null;
                    plugin.LowLevelEvaluation(root, args, ref store, ref result);
                    return Evaluate(Entry.Create(result), store, new Dictionary<string, Complex>());
                }
            }
            throw new UnknownException(entry.Text);
        }

        private static Complex Leaf(string text, Dictionary<string, Complex> bound)
        {
            if (bound.TryGetValue(text, out Complex value))
            {
                return value;
            }
            switch (text)
            {
                case "∞":
                    return double.PositiveInfinity;
                case "-∞":
                    return double.NegativeInfinity;
                case "π":
                    return System.Math.PI;
                case "i":
                    return Complex.ImaginaryOne;
                case "NaN":
                    return double.NaN;
            }
            if (char.IsDigit(text[0]) || text.Length > 1 && text[0] == '-' && char.IsDigit(text[1]))
            {
                return double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
            }
            throw new UnknownException(text);
        }

        private static Complex Scalar(TValue value)
        {
            if (value.IsMatrix)
            {
                throw new MathException(Errors.Dimension);
            }
            return value.Elements[0];
        }

        private static TValue AsMatrix(TValue value)
        {
            return value.IsMatrix ? value : new TValue(1, 1, value.Elements);
        }

        private static TValue Map(TValue value, Func<Complex, Complex> f)
        {
            Complex[] elements = value.Elements.Select(f).ToArray();
            return value.IsMatrix ? new TValue(value.Rows, value.Cols, elements) : new TValue(elements[0]);
        }

        // A binary operator on two numbers, or element by element on a matrix and a number (and on
        // two matrices of one size for + and -).
        private static TValue Combine(string op, TValue a, TValue b)
        {
            if (!a.IsMatrix)
            {
                return Map(b, z => Operate(op, a.Elements[0], z));
            }
            if (!b.IsMatrix)
            {
                return Map(a, z => Operate(op, z, b.Elements[0]));
            }
            if ((op != "+" && op != "-") || a.Rows != b.Rows || a.Cols != b.Cols)
            {
                throw new MathException(Errors.Dimension);
            }
            return new TValue(a.Rows, a.Cols, a.Elements.Zip(b.Elements, (x, y) => Operate(op, x, y)).ToArray());
        }

        // Arithmetic stays real where both numbers are real, so ∞ works as in real arithmetic;
        // comparisons read the real parts and give 1 or 0.
        private static Complex Operate(string op, Complex a, Complex b)
        {
            bool real = a.Imaginary == 0 && b.Imaginary == 0;
            double x = a.Real, y = b.Real;
            switch (op)
            {
                case "+":
                    return real ? x + y : a + b;
                case "-":
                    return real ? x - y : a - b;
                case "*":
                    return real ? x * y : a * b;
                case "/":
                    if (b == Complex.Zero)
                    {
                        throw new MathException(Errors.NewDivisionByZero);
                    }
                    return real ? x / y : a / b;
                case "^":
                    if (a == Complex.Zero)
                    {
                        if (b == Complex.Zero)
                        {
                            return 1;
                        }
                        if (y < 0)
                        {
                            throw new MathException(Errors.NewDivisionByZero);
                        }
                        return 0;
                    }
                    return real && (x > 0 || y == System.Math.Floor(y)) ? System.Math.Pow(x, y) : Complex.Pow(a, b);
                case "<":
                    return x < y ? 1 : 0;
                case ">":
                    return x > y ? 1 : 0;
                case "≤":
                    return x <= y ? 1 : 0;
                case "≥":
                    return x >= y ? 1 : 0;
                case "≡":
                    return a == b ? 1 : 0;
                case "&":
                    return a != Complex.Zero && b != Complex.Zero ? 1 : 0;
                default:
                    return a != Complex.Zero || b != Complex.Zero ? 1 : 0;
            }
        }

        // Γ of a real number, ∞ at its poles (0 and the negative integers).
        private static Complex Gamma(Complex z)
        {
            double x = z.Real;
            if (x <= 0 && x == System.Math.Floor(x))
            {
                return double.PositiveInfinity;
            }
            return x == System.Math.Floor(x) && x <= 171 ? SpecialFunctions.Factorial((int)x - 1) : SpecialFunctions.Gamma(x);
        }

        // Linear interpolation in the table (xs, ys), xs non-decreasing; the end values outside it.
        private static Complex Linterp(Complex[] xs, Complex[] ys, double x)
        {
            if (x <= xs[0].Real)
            {
                return ys[0];
            }
            for (int k = 1; k < xs.Length; k++)
            {
                if (x <= xs[k].Real)
                {
                    double x0 = xs[k - 1].Real, x1 = xs[k].Real;
                    return ys[k - 1] + (ys[k] - ys[k - 1]) * ((x - x0) / (x1 - x0));
                }
            }
            return ys[ys.Length - 1];
        }
    }
}
