using System;
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;

namespace StatisticalTools.RandomNumbers
{
    public class UniformRealNumbers
    {
        public static string SMathPrimitiveName = "Random";

        public static TermInfo GetTermInfos_1()  
        {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns a vector containing \"1:number\" of random values between 0 and 1 with uniform distribution.", FunctionSections.Scalar, true, new ArgumentInfo(ArgumentSections.NumberOrExpression));
        }

        public static TermInfo GetTermInfos_2()  
        {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns a \"1:number\" x \"2:number\" rectangular matrix containing random values between 0 and 1 with uniform distribution.", FunctionSections.Scalar, true, new ArgumentInfo(ArgumentSections.NumberOrExpression), new ArgumentInfo(ArgumentSections.NumberOrExpression));
        }

        public static bool IsSupport(Term root)
        {
            if (root.Text == SMathPrimitiveName)
            {
                if (root.ArgsCount == 1 || root.ArgsCount == 2) {return true;} 
            }return false;
        }

        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            Term[] size_row = Computation.Preprocessing(args[0], ref context);  
            Term[] size_col = root.ArgsCount == 2 ? Computation.Preprocessing(args[1], ref context) : new Term[] { new Term("1", TermType.Number, 0) };
            result = getRandom(size_row, size_col, context);
            return true;
        }

        /// <summary>
        /// Returns values in [0;1) from Random.NextDouble. A row count of 0 gives a scalar, and
        /// negative dimensions are rejected.
        /// </summary>
        public static Term[] getRandom(Term[] size_rows, Term[] size_cols, Store store)
        {
            List<Term> list = new List<Term>();
            Random rnd = new Random(Guid.NewGuid().GetHashCode());
            int rows = Convert.ToInt32(TermsConverter.ToString(size_rows));
            int columns = Convert.ToInt32(TermsConverter.ToString(size_cols));
            if (rows < 0 || columns < 0)
            {
                throw new MathException(Errors.ArgumentDomainError);
            }

            if (rows == 0)// Scalar
            {
                // ToString may give E notation for small values, such as "1E-05". That form
                // becomes "1*10^-05" so the result can be parsed as a worksheet expression.
                string temp = rnd.NextDouble().ToString();
                // if exponential, transform the number from E notation into ^ notation
                temp = temp.Replace("E","*10^");
                // if the system decimal symbol differs, it must be changed to DecimalSymbolStandard
                if(GlobalProfile.DecimalSymbolSystem != GlobalProfile.DecimalSymbolStandard){
                        // The culture's decimal symbol is replaced with the standard symbol, so
                        // that a comma-decimal system does not produce text that fails to parse.
                        temp = temp.Replace(Convert.ToString(GlobalProfile.DecimalSymbolSystem), Convert.ToString(GlobalProfile.DecimalSymbolStandard));
                }
                list.AddRange(TermsConverter.ToTerms(temp));
            }
            else// Matrix
            {
		        // 1) adding the data to the list sorted as ROW by ROW (just like SMath store matrices)
                bool noEnglish = GlobalProfile.DecimalSymbolSystem != GlobalProfile.DecimalSymbolStandard;
		        for(int R = 1; R <= rows; R++){
			        for(int C = 1; C <= columns; C++){
				        string temp = rnd.NextDouble().ToString();
				        // if exponential, transform the number from E notation into ^ notation
				        temp = temp.Replace("E","*10^");
				        // if the system decimal symbol differs, it must be changed to DecimalSymbolStandard
				        if(noEnglish){
					        temp = temp.Replace(Convert.ToString(GlobalProfile.DecimalSymbolSystem), Convert.ToString(GlobalProfile.DecimalSymbolStandard));
				        }
			            list.AddRange(TermsConverter.ToTerms(temp)); 
			        }
		        }
		        // 2) adding the size of the matrix
		        list.AddRange(size_rows);
		        // The dimension terms follow the elements, so mat() receives 2 + rows·columns
		        // arguments.
		        list.AddRange(size_cols);
		        // 3) putting elements in a rectangular matrix
		        list.Add(new Term(Functions.Mat, TermType.Function, 2 + columns * rows));
		        // 4) eval the result of the expression
		        list.Add(new Term(Functions.Eval, TermType.Function, 1));
            }
            return Computation.Preprocessing(list.ToArray(), ref store);
        }
    }
}
