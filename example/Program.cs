using System;
using NationalInstruments.VeriStand.Internal;

namespace Example
{
    /// <summary>
    /// Prints the tokens of the channel formula given as the first argument, one a line.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                foreach (string token in FormulaUtilities.TokenizeFormula(args[0]))
                    Console.WriteLine(token);
                return 0;
            }
            catch (FormulaTokenizerException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
