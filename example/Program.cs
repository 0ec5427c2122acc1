// Does the host program's part: loads the plug-in, then evaluates each worksheet line given as an
// argument, or with no argument lists every function with its help text.
using System;
using System.Linq;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using StatisticalTools;

Plugin plugin = new Plugin();
Computation.Register(plugin);

if (args.Length == 0)
{
    foreach (TermInfo info in plugin.TermInfos)
    {
        Console.WriteLine($"{info.Text}({info.Arguments.Length}): {info.Description}");
    }
}

foreach (string line in args)
{
    Console.WriteLine(line);
    try
    {
        Store store = null;
        Term[] result = Computation.Preprocessing(TermsConverter.ToTerms(line), ref store);
        try
        {
            TValue value = Computation.NumericCalculation(result, ref store).obj;
            for (int row = 0; row < Math.Max(value.Rows, 1); row++)
            {
                int cols = Math.Max(value.Cols, 1);
                Console.WriteLine("  " + string.Join("  ", value.Elements.Skip(row * cols).Take(cols).Select(z => new TValue(z))));
            }
        }
        catch (MathException)
        {
            // Unknown names leave the result symbolic.
            Console.WriteLine("  " + TermsConverter.ToString(result));
        }
    }
    catch (MathException e)
    {
        Console.WriteLine("  error: " + e.ErrorId + " (" + e.Message + ")");
    }
}
