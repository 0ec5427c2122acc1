// Stand-in for the host program's SMath.Manager types that the plug-in uses: terms, their help
// records, the host's function names, its errors and the plug-in interface.
using System;
using System.Globalization;

namespace SMath.Manager
{
    public enum TermType
    {
        Operand, Operator, Function, Number, Constant, MathOperator, Operation, Primitive, UserDefinedFunction, BasedOnXXX
    }

    // One token of a postfix list; ArgsCount is the number of subexpressions it takes.
    public class Term
    {
        public string Text { get; set; }
        public TermType Type { get; }
        public int ArgsCount { get; }

        public Term(string text, TermType type, int argsCount)
        {
            Text = text;
            Type = type;
            ArgsCount = argsCount;
        }

        public Term(string text, TermType type) : this(text, type, 0)
        {
        }

        public override string ToString()
        {
            return Text;
        }
    }

    [Flags]
    public enum ArgumentSections
    {
        All = 1, Any = 1 << 1, AnyNumber = 1 << 2, Default = 1 << 3, Double = 1 << 4, Item = 1 << 5, Matrix = 1 << 6,
        MatrixRange = 1 << 7, NonNegative = 1 << 8, Number = 1 << 9, NumberOrExpression = 1 << 10, Numbers = 1 << 11,
        Numeric = 1 << 12, RealNumber = 1 << 13, Symbolic = 1 << 14, Text = 1 << 15, Value = 1 << 16, Variable = 1 << 17,
        Variables = 1 << 18, Vector = 1 << 19
    }

    public enum FunctionSections
    {
        Advanced, Math, Mathematics, Numeric, Other, Scalar, Simple, Statistical, Statistics
    }

    public class ArgumentInfo
    {
        public ArgumentInfo(ArgumentSections sections)
        {
        }
    }

    // The help record of one form of a function, as the host lists it.
    public class TermInfo
    {
        public string Text { get; }
        public string Description { get; }
        public ArgumentInfo[] Arguments { get; }

        public TermInfo(string text, TermType type, string description, FunctionSections section, bool flag, params ArgumentInfo[] arguments)
        {
            Text = text;
            Description = description;
            Arguments = arguments;
        }
    }

    // The texts of the host's built-in functions.
    public static class Functions
    {
        public const string Abs = "abs", Augment = "augment", Diff = "diff", El = "el", Eval = "eval", Exp = "exp",
            Gamma = "gamma", If = "if", Int = "int", Length = "length", Linterp = "linterp", Ln = "ln", Log = "log",
            Mat = "mat", Product = "product", Range = "range", Sign = "sign", Sqrt = "sqrt", Sum = "sum", Sys = "sys",
            Tg = "tg", Trunc = "trunc";
    }

    public enum Errors
    {
        ArgumentDomainError, ArgumentNotInRange, ArgumentOutOfBounds, ArgumentOutOfRange, BadArguments, BadValue, Cross,
        Dimension, EvaluationError, ExpectingPositiveIntegerNumber, Invalid, InvalidArgValue, InvalidParameter,
        InvalidTypes, InvalidValue2, NewDivisionByZero, NewInDomain, OutOfRange, PValueMustBeInRange, Result_Argument,
        ValueError
    }

    public class MathException : Exception
    {
        public Errors ErrorId { get; }

        public MathException(Errors errorId) : this(errorId, errorId.ToString())
        {
        }

        public MathException(Errors errorId, string message) : base(message)
        {
            ErrorId = errorId;
        }
    }

    public static class GlobalProfile
    {
        public static char DecimalSymbolStandard = '.';
        public static char DecimalSymbolSystem = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
    }

    // What the host needs of a loaded plug-in: its help records and the evaluation of its terms.
    public interface IPlugin
    {
        TermInfo[] TermInfos { get; }

        bool IsSupport(Term root);

        bool LowLevelEvaluation(Term root, Term[][] args, ref SMath.Math.Store store, ref Term[] result);
    }
}

// Namespaces that the plug-in imports without using a type of them.
namespace SMath.Controls
{
    public static class ControlsNamespace { }
}

namespace SMath.Math.Symbolic
{
    public static class SymbolicNamespace { }
}

namespace SMath.Math.Formatting
{
    public static class FormattingNamespace { }
}
