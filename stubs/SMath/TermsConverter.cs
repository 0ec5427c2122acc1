// Stand-in for the host program's converter between worksheet text (infix) and postfix term lists.
using System.Collections.Generic;
using System.Linq;

namespace SMath.Manager
{
    public static class TermsConverter
    {
        private static readonly string[] BinaryOperators = { "+", "-", "*", "/", "^", "<", ">", "≤", "≥", "≡", "&", "|" };

        // Reads numbers, names (dots allowed), ∞, π, + - * / ^ with unary minus, parentheses and
        // function calls with comma-separated arguments.
        public static Term[] ToTerms(string text)
        {
            Parser parser = new Parser(text);
            parser.Sum();
            if (parser.Position < text.Length)
            {
                throw new MathException(Errors.EvaluationError, "Unexpected '" + text[parser.Position] + "' in " + text);
            }
            return parser.Terms.ToArray();
        }

        public static string ToString(Term[] terms)
        {
            return Write(Entry.Create(terms));
        }

        private static string Write(Entry entry)
        {
            if (entry.ArgsCount == 0)
            {
                return entry.Text;
            }
            List<string> items = entry.Items.Select(item => item.ArgsCount > 0 && IsOperator(item) ? "(" + Write(item) + ")" : Write(item)).ToList();
            if (IsOperator(entry))
            {
                if (entry.ArgsCount == 2)
                {
                    return items[0] + entry.Text + items[1];
                }
                return entry.Text == "!" ? items[0] + "!" : entry.Text + items[0];
            }
            return entry.Text + "(" + string.Join(", ", items) + ")";
        }

        private static bool IsOperator(Entry entry)
        {
            return entry.ArgsCount == 2 && BinaryOperators.Contains(entry.Text) || entry.ArgsCount == 1 && (entry.Text == "-" || entry.Text == "!");
        }

        private class Parser
        {
            private readonly string text;
            public int Position;
            public readonly List<Term> Terms = new List<Term>();

            public Parser(string text)
            {
                this.text = text;
            }

            private char Next()
            {
                while (Position < text.Length && char.IsWhiteSpace(text[Position]))
                {
                    Position++;
                }
                return Position < text.Length ? text[Position] : '\0';
            }

            private bool Take(char c)
            {
                if (Next() != c)
                {
                    return false;
                }
                Position++;
                return true;
            }

            public void Sum()
            {
                Product();
                for (char c = Next(); c == '+' || c == '-'; c = Next())
                {
                    Position++;
                    Product();
                    Terms.Add(new Term(c.ToString(), TermType.Operator, 2));
                }
            }

            private void Product()
            {
                Unary();
                for (char c = Next(); c == '*' || c == '/'; c = Next())
                {
                    Position++;
                    Unary();
                    Terms.Add(new Term(c.ToString(), TermType.Operator, 2));
                }
            }

            private void Unary()
            {
                if (Take('-'))
                {
                    Unary();
                    Terms.Add(new Term("-", TermType.Operator, 1));
                    return;
                }
                Primary();
                if (Take('^'))
                {
                    Unary();
                    Terms.Add(new Term("^", TermType.Operator, 2));
                }
            }

            private void Primary()
            {
                char c = Next();
                int start = Position;
                if (Take('('))
                {
                    Sum();
                    Expect(')');
                }
                else if (char.IsDigit(c))
                {
                    while (Position < text.Length && (char.IsDigit(text[Position]) || text[Position] == '.'))
                    {
                        Position++;
                    }
                    Terms.Add(new Term(text.Substring(start, Position - start), TermType.Number, 0));
                }
                else if (char.IsLetter(c) || c == '∞')
                {
                    while (Position < text.Length && (char.IsLetterOrDigit(text[Position]) || text[Position] == '.' || text[Position] == '_' || text[Position] == '∞'))
                    {
                        Position++;
                    }
                    string name = text.Substring(start, Position - start);
                    int count = 0;
                    if (Take('('))
                    {
                        do
                        {
                            Sum();
                            count++;
                        }
                        while (Take(','));
                        Expect(')');
                    }
                    Terms.Add(new Term(name, count > 0 ? TermType.Function : TermType.Operand, count));
                }
                else
                {
                    throw new MathException(Errors.EvaluationError, "Unexpected '" + c + "' in " + text);
                }
            }

            private void Expect(char c)
            {
                if (!Take(c))
                {
                    throw new MathException(Errors.EvaluationError, "Expected '" + c + "' in " + text);
                }
            }
        }
    }
}
