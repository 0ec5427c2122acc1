/*
 * Registers an SMath function that returns uniformly distributed random integers between two
 * bounds, inclusive. The result is one scalar, a column vector of a given length, or a matrix with
 * given rows and columns. IsSupport accepts two to four arguments. LowLevelEvaluation maps them
 * onto rows, columns, minimum and maximum and calls getRandom, which draws the numbers with
 * System.Random and returns them as an evaluated scalar or mat expression.
 */
using System;
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;

namespace StatisticalTools.RandomNumbers
{
    public class UniformNaturalNumbers
    {
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("Random.N");

        public static TermInfo GetTermInfos_2()  
        {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns a random value between \"1:number\" and \"2:number\" with uniform distribution. \"1:number\" and \"2:number\" must be between " + Int32.MinValue.ToString() + " and " + (Int32.MaxValue - 1).ToString() + ".", FunctionSections.Scalar, true, new ArgumentInfo(ArgumentSections.NumberOrExpression), new ArgumentInfo(ArgumentSections.NumberOrExpression));
        }

        public static TermInfo GetTermInfos_3()  
        {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns a vector containing \"1:number\" of random values between \"2:number\" and \"3:number\" with uniform distribution. \"2:number\" and \"3:number\" must be between " + Int32.MinValue.ToString() + " and " + (Int32.MaxValue - 1).ToString() + ".", FunctionSections.Scalar, true, new ArgumentInfo(ArgumentSections.NumberOrExpression), new ArgumentInfo(ArgumentSections.NumberOrExpression), new ArgumentInfo(ArgumentSections.NumberOrExpression));
        }

        public static TermInfo GetTermInfos_4()  
        {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns a \"1:number\" x \"2:number\" rectangular matrix containing random values between \"3:number\" and \"4:number\" with uniform distribution. \"3:number\" and \"4:number\" must be between " + Int32.MinValue.ToString() + " and " + (Int32.MaxValue - 1).ToString() + ".", FunctionSections.Scalar, true, new ArgumentInfo(ArgumentSections.NumberOrExpression), new ArgumentInfo(ArgumentSections.NumberOrExpression), new ArgumentInfo(ArgumentSections.NumberOrExpression), new ArgumentInfo(ArgumentSections.NumberOrExpression));
        }

        public static bool IsSupport(Term root)
        {
            // Matches two, three or four arguments; the argument count decides the result's shape
            // in LowLevelEvaluation.
            if (root.Text == SMathPrimitiveName && root.ArgsCount >= 2 && root.ArgsCount <= 4)
            {return true;}return false;
        }

        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            // With two arguments rows becomes 0, the scalar marker. With three, columns stays 1,
            // so the first argument sets the length of a column vector. The bounds are always the
            // last two arguments. Example: (3, 1, 6) gives rows 3, columns 1 and bounds 1 and 6.
            Term[] size_row = root.ArgsCount > 2 ? Computation.Preprocessing(args[0], ref context) : new Term[] { new Term("0", TermType.Number, 0) };
            Term[] size_col = root.ArgsCount > 3 ? Computation.Preprocessing(args[1], ref context) : new Term[] { new Term("1", TermType.Number, 0) };
            Term[] value_min = Computation.Preprocessing(args[root.ArgsCount - 2], ref context);  
            Term[] value_max = Computation.Preprocessing(args[root.ArgsCount - 1], ref context);
            result = getRandom(size_row, size_col , value_min, value_max, context);
            return true;
        }

        public static Term[] getRandom(Term[] size_rows, Term[] size_cols, Term[] values_min, Term[] values_max, Store store)
        {
            List<Term> list = new List<Term>();
            // Each call seeds a new generator from the hash of a freshly generated Guid rather
            // than a fixed value.
            Random rnd = new Random(Guid.NewGuid().GetHashCode());
            // Sizes and bounds are parsed from the text of the evaluated terms with
            // Convert.ToInt32, which throws on text that is not an integer within Int32 range.
            int rows = Convert.ToInt32(TermsConverter.ToString(size_rows));
            int columns = Convert.ToInt32(TermsConverter.ToString(size_cols));
            if (rows < 0 || columns < 0)
            {
                throw new MathException(Errors.ArgumentDomainError);
            }
            int min = Convert.ToInt32(TermsConverter.ToString(values_min));
            int max = Convert.ToInt32(TermsConverter.ToString(values_max));
            // Bounds given in reverse order are swapped, so (6, 1) behaves like (1, 6).
            if (min > max)
            {
                int tmp = min;
                min = max;
                max = tmp;
            }
            // Random.Next excludes its upper bound, so adding 1 makes max itself reachable. The
            // documented limit of Int32.MaxValue − 1 keeps this sum within int.
            max = max + 1;

            // Rows 0 means a single value; negative sizes were already rejected above.
            if (rows == 0)// Scalar
            {
                list.AddRange(TermsConverter.ToTerms(rnd.Next(min, max).ToString()));
            }
            else// Matrix
            {
		        // 1) adding the data to the list sorted as ROW by ROW (just like SMath store matrices)
		        for(int R = 1; R <= rows; R++){
			        // Draws rows × columns values in row order. Example: 2 rows and 3 columns give
			        // six values.
			        for(int C = 1; C <= columns; C++){
			            list.AddRange(TermsConverter.ToTerms(rnd.Next(min, max).ToString())); 
			        }
		        }
		        // 2) adding the size of the matrix
		        list.AddRange(size_rows);
		        // The original size terms, not the parsed integers, follow the data. Mat consumes
		        // every element plus these two sizes, so a 2 × 3 matrix takes 8 operands.
		        list.AddRange(size_cols);
		        // 3) putting elements in a rectangular matrix
		        list.Add(new Term(Functions.Mat, TermType.Function, 2 + columns * rows));
		        // 4) eval the result of the expression
		        list.Add(new Term(Functions.Eval, TermType.Function, 1));
            }
            // Evaluates the built expression in the given store and returns the resulting terms.
            return Computation.Preprocessing(list.ToArray(), ref store);
        }
    }
}
