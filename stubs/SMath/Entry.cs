// Stand-in for the host program's expression tree (SMath.Manager.Entry), built from a postfix list.
using System.Collections.Generic;

namespace SMath.Manager
{
    public class Entry
    {
        private readonly Term term;

        // The arguments in call order.
        public List<Entry> Items { get; } = new List<Entry>();

        public string Text => term.Text;
        public TermType Type => term.Type;
        public int ArgsCount => term.ArgsCount;

        // The number of nodes of this subtree, the node included.
        public int RecurseItemsCount
        {
            get
            {
                int count = 1;
                foreach (Entry item in Items)
                {
                    count += item.RecurseItemsCount;
                }
                return count;
            }
        }

        private Entry(Term term)
        {
            this.term = term;
        }

        // Each term takes the ArgsCount subtrees before it; a well-formed list leaves one tree.
        public static Entry Create(IEnumerable<Term> terms)
        {
            Stack<Entry> stack = new Stack<Entry>();
            foreach (Term term in terms)
            {
                Entry entry = new Entry(term);
                if (stack.Count < term.ArgsCount)
                {
                    throw new MathException(Errors.EvaluationError, "Missing arguments of " + term.Text);
                }
                for (int k = 0; k < term.ArgsCount; k++)
                {
                    entry.Items.Insert(0, stack.Pop());
                }
                stack.Push(entry);
            }
            if (stack.Count != 1)
            {
                throw new MathException(Errors.EvaluationError, "Not one expression");
            }
            return stack.Pop();
        }

        // Every node, root first, each subtree a block that starts at its root (the reversed postfix list).
        public List<Entry> ToRevertedList()
        {
            List<Entry> list = new List<Entry>();
            Revert(list);
            return list;
        }

        private void Revert(List<Entry> list)
        {
            list.Add(this);
            for (int k = Items.Count - 1; k >= 0; k--)
            {
                Items[k].Revert(list);
            }
        }

        // The postfix list of this subtree, in fresh terms; names in bound are written as their values.
        public List<Term> ToTerms(IDictionary<string, Term[]> bound = null)
        {
            List<Term> terms = new List<Term>();
            AddTerms(terms, bound);
            return terms;
        }

        private void AddTerms(List<Term> terms, IDictionary<string, Term[]> bound)
        {
            if (ArgsCount == 0 && bound != null && bound.TryGetValue(Text, out Term[] value))
            {
                terms.AddRange(value);
                return;
            }
            foreach (Entry item in Items)
            {
                item.AddTerms(terms, bound);
            }
            terms.Add(new Term(Text, Type, ArgsCount));
        }

        public override string ToString()
        {
            return TermsConverter.ToString(ToTerms().ToArray());
        }
    }
}
