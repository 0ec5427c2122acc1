/*
 * Inspects and rewrites SMath term sequences: it collects unknown operand names, counts the
 * elements of a vector or matrix expression, puts a value vector in place of unknowns, and
 * rebuilds a matrix as a single column. FindUnknowns walks an entry's flattened terms and descends
 * into diff, int, sum and product arguments; ContainsUnknowns and GetNumOfElements build on it.
 * setValues asks getArrayOfVariables for the sorted unknowns and replaces each one with an element
 * of varValues before running Computation.Preprocessing. variables2std first applies sys2mat, then
 * sizes the result with GetNumOfElements.
 */
using System;
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math.Numeric;
using SMath.Math;
using Meta.Numerics;

namespace StatisticalTools
{
    public static class SharedFunctions
    {
        /// <summary>
        /// Context passed to NumericCalculation in GetNumOfElements; nothing in this class assigns
        /// it.
        /// </summary>
        public static Store EmptyStore;

        // The text of a true comparison, as Preprocessing gives it.
        public static string booleanOne = "1";

        /// <summary>
        /// Appends each unknown name once, in order of first appearance, and leaves names already
        /// in matches untouched.
        /// </summary>
        public static void FindUnknowns(Entry values, ref List<string> matches)
        {
            List<Entry> terms = values.ToRevertedList();
            for (int i = 0; i < terms.Count; )
            {
                if (terms[i].Type == TermType.Operand)
                {
                    if (IsUnknownOperand(terms[i].Text) && !matches.Contains(terms[i].Text))
                    {
                        matches.Add(terms[i].Text);
                    }
                    i++;
                }
                else if (terms[i].Type == TermType.Function && terms[i].ArgsCount > 1)
                {
                    // For diff only the differentiated expression, Items[0], is searched, and
                    // RecurseItemsCount skips the function's nested terms so the other arguments
                    // are never collected.
                    if ((terms[i].ArgsCount == 2 || terms[i].ArgsCount == 3) && terms[i].Text == Functions.Diff)
                    {
                        FindUnknowns(terms[i].Items[0], ref matches);
                        i += terms[i].RecurseItemsCount;
                        continue;
                    }

                    // A two-argument int likewise contributes only its integrand.
                    if (terms[i].ArgsCount == 2 && terms[i].Text == Functions.Int)
                    {
                        FindUnknowns(terms[i].Items[0], ref matches);
                        i += terms[i].RecurseItemsCount;
                        continue;
                    }

                    // The iterator must add exactly one new name. If it is already in matches, or
                    // holds two unknowns, the count check throws.
                    if (terms[i].ArgsCount == 4 && (terms[i].Text == Functions.Int || terms[i].Text == Functions.Sum || terms[i].Text == Functions.Product))
                    {
                        // Validate there is only one operand in iterator
                        int count = matches.Count;
                        FindUnknowns(terms[i].Items[1], ref matches);

                        // There is an unknown inside the iterator
                        if (matches.Count != count + 1)
                        {
                            throw new Exception ("Unable to resolve the iterator of: " + terms[i].ToString());
                        }

                        FindUnknowns(terms[i].Items[0], ref matches);
                        FindUnknowns(terms[i].Items[2], ref matches);
                        FindUnknowns(terms[i].Items[3], ref matches);
                        // The iterator sits at index count, so this drops it and keeps names added
                        // afterwards. With matches [a], iterator k gives [a, k], a bound adding n
                        // gives [a, k, n], and RemoveAt(1) leaves [a, n].
                        matches.RemoveAt(count);

                        i += terms[i].RecurseItemsCount;
                        continue;
                    }
                    else
                    {
                        // Other multi-argument functions advance by one, so their arguments are
                        // reached as later terms.
                        i++;
                    }
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Only the keys are read; the bool values play no part.
        /// </summary>
        private static readonly Dictionary<string, bool> ReservedOperands = new Dictionary<string, bool>
        {
            {"∞", false},
            {"i", false},
            {"#", false},
            {"π", false},
            {"e", false}
        };

        /// <summary>
        /// True when the name does not start with a digit, single quote or double quote and is not
        /// reserved. An empty string throws IndexOutOfRangeException at value[0].
        /// </summary>
        public static bool IsUnknownOperand(string value)
        {
            if (!char.IsDigit(value[0]) && value[0] != '\'' && value[0] != '\"' && !ReservedOperands.ContainsKey(value))
            {
                return true;
            }

            return false;
        }

        public static bool ContainsUnknowns(Term[] terms)
        {
            List<string> unknowns = new List<string>();

            FindUnknowns(Entry.Create(terms), ref unknowns);

            return unknowns.Count > 0;
        }

        public static int GetNumOfElements(Term[] terms)
        {
            try
            {
                // Appends length and eval in postfix order, evaluating eval(length(terms)); the
                // double result is truncated to int.
                return (int)Computation.NumericCalculation(Entry.Create(new List<Term>(terms) {new Term(Functions.Length, TermType.Function, 1), new Term(Functions.Eval, TermType.Function, 1)}), EmptyStore).obj.ToDouble();
            }
            catch
            {
                // Any failure yields -1 if the expression has unknowns and 0 otherwise.
                // variables2std treats both as nothing to rebuild.
                if (ContainsUnknowns(terms))
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        public static string setPrimitiveName(string name)
        {
           name = name.Replace(';', ';'); 
           return name; 
        }
        
        /// <summary>
        /// Terms are reference objects, so renaming Text also changes the caller's array elements,
        /// not just the returned copy.
        /// </summary>
        public static Term[] sys2mat(Term[] variable)
        {
            List<Term> terms = new List<Term>(variable);
            for (int i = 0; i < terms.Count; i++)
            {
                if (terms[i].Type == TermType.Function && terms[i].ArgsCount > 2 && terms[i].Text == Functions.Sys)
                {
                    terms[i].Text = Functions.Mat;
                }
            }

            return terms.ToArray();
        }

        /// <summary>
        /// Unlike IsUnknownOperand, "#" and names starting with a double quote count as unknown
        /// here.
        /// </summary>
        public static bool isUnknownOperand(string operandName)
        {
            List<string>r = new List<string>();
            r.Add("∞");
            r.Add("i");
            r.Add("π");
            r.Add("e");
            if (!char.IsDigit(operandName[0]) && !operandName.StartsWith("'") && r.IndexOf(operandName) == -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scans the flat term list without descending into diff or int, so their variables are
        /// included. The result is distinct names in default sort order.
        /// </summary>
        public static string[] getArrayOfVariables(Term[] terms, Store context)
        {
            int i = 0, var = 0;
            List<string> unknowns = new List<string>();
            for (; i < terms.Length; i++)
            {
                String term = terms[i].Text;
                if (terms[i].Type == TermType.Operand && isUnknownOperand(term) &&
                    unknowns.IndexOf(terms[i].Text) == -1)
                {                                                                                                                               
                  unknowns.Add(terms[i].Text);
                  var++;
                 }
            }
            if(var>0)
                unknowns.Sort();
            return unknowns.ToArray();
        }
        
       /// <summary>
       /// Each unknown not tied to diff or int becomes the whole varValues sequence. When there are
       /// several unknowns it is followed by a 1-based index and el, so with unknowns [x, y], y
       /// becomes el(varValues, 2).
       /// </summary>
       public static Term[] setValues(Term[] terms, Term[] varValues, Store context)
       {
            int i = 0;
            string[] unknowns = getArrayOfVariables(terms, context);
            List<Term> copyTerms = new List<Term>();
            for (; i < terms.Length; i++)
            {
                string term = terms[i].Text;
                if (terms[i].Type == TermType.Operand && isUnknownOperand(term))
                {
                    // An operand right before a two-argument diff, or two places before a
                    // three-argument diff, stays as the variable of differentiation.
                    if (i < terms.Length - 1 && (terms[i + 1].Text == Functions.Diff && terms[i + 1].ArgsCount == 2) ||
                        (i < terms.Length - 2 && terms[i + 2].Text == Functions.Diff && terms[i + 2].ArgsCount == 3))
                        
                    {
                        copyTerms.Add(terms[i]);
                    }
                    else if ((i < terms.Length - 3 && terms[i + 3].ToString() == Functions.Int && terms[i + 3].ArgsCount == 4) ||
                         (i < (terms.Length - 1) && terms[i + 1].ToString() == Functions.Int && terms[i + 1].ArgsCount == 2))
                    {
                        copyTerms.Add(terms[i]);
                    }
                    else
                    {
                        copyTerms.AddRange(varValues);
                        if (unknowns.Length > 1)
                        {
                            copyTerms.Add(new Term((Array.IndexOf(unknowns, term) + 1).ToString(), TermType.Operand, 0));
                            copyTerms.Add(new Term(Functions.El, TermType.Function, 2));
                        }
                     }
                }
                else
                    copyTerms.Add(terms[i]);
            }
            // The substituted terms are preprocessed against the caller's context.
            return Computation.Preprocessing(copyTerms.ToArray(), ref context);
        }

        /// <summary>
        /// Expects the last three terms to be rows, columns and mat. Walking backwards from the
        /// last element, it copies elements and folds each nested mat's rows*cols-1 into the count.
        /// </summary>
        public static Term[] variables2std(Term[] refValues, Store context)
        {
            refValues = SharedFunctions.sys2mat(refValues);
            int num = SharedFunctions.GetNumOfElements(refValues);
            // An unknown or unevaluable size returns the terms with only sys renamed to mat.
            if (num <= 0)
            {
                return refValues;
            }

            List<Term> getTerms = new List<Term>();

            int i = refValues.Length - 4;
            int zerosToAdd = 0;
            for (; i > -1; i--)
            {
                if (refValues[i].Text == Functions.Mat)
                {
                    zerosToAdd += int.Parse(refValues[i - 1].Text) * int.Parse(refValues[i - 2].Text) - 1;
                    i -= 3;
                }

                getTerms.Insert(0, refValues[i]);
            }

            zerosToAdd += num;

            getTerms.Add(new Term(zerosToAdd.ToString(), TermType.Operand, 0));
            getTerms.Add(new Term("1", TermType.Operand, 0));
            // Builds a one-column mat whose argument count is the row count plus the two
            // dimensions. For example, mat(a, b, c, 3, 1) with num 3 rebuilds as a b c 3 1 mat(5).
            getTerms.Add(new Term(Functions.Mat, TermType.Function, zerosToAdd + 2));

            return Computation.Preprocessing(getTerms.ToArray(), ref context);
        }
    }
}
