/*
 * Splits a channel formula into tokens by repeatedly reading one token from the front of the
 * string and removing it. Numbers, bracketed channel names, operators, commas, parentheses and a
 * fixed set of function prefixes are recognized. Anything else, an unclosed bracket, or unbalanced
 * parentheses raises FormulaTokenizerException.
 */
using System;
using System.Collections.Generic;

namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>
    /// Utitility methods for parsing channel formulas.
    /// </summary>
    public static class FormulaUtilities
    {
        /// <summary>
        /// TokenizeFormula takes a formula string and converts it into its constituent tokens.
        /// </summary>
        /// <param name="formula">Formula string that needs to be tokenized.</param>
        /// <returns>A string array of tokens.</returns>
        public static string[] TokenizeFormula(string formula)
        {
            List<string> tokens = new List<string>();
            int charsRead;
            // Counts open parentheses, including those opened by function tokens such as "log(",
            // minus closing ones; it must never go negative and must end at zero.
            int parens = 0;

            while (formula.Length > 0)
            {
                charsRead = 1;
                // A number's digits and decimal separator are one token; a decimal comma becomes
                // '.', so "0,04" gives "0.04".
                if (Char.IsDigit(formula, 0))
                {
                    while (charsRead < formula.Length && (Char.IsDigit(formula, charsRead) || formula[charsRead] == '.' || formula[charsRead] == ','))
                    {
                        // The substitution edits the working formula, so the token taken later
                        // already holds the dot.
                        if (formula[charsRead] == ',')
                            formula = formula.Remove(charsRead, 1).Insert(charsRead, ".");
                        charsRead++;
                    }
                }
                else if (formula[0] == '[')
                {
                    // A channel name runs to the first ']' and keeps any spaces inside, so "[Boost
                    // Voltage]" is one token.
                    while (charsRead < formula.Length && formula[charsRead] != ']')
                        charsRead++;

                    if (charsRead == formula.Length)
                        throw new FormulaTokenizerException(ResXKeys.FormulaTokenizer_UnbalancedSquareBrackets);
                    if (formula[charsRead] == ']')
                        charsRead++;
                }

                /* 
                 * "[CDAQ/ai3]-log(-[CDAQ/ai2],10)+[gs]-0.04"
                 * "(([Boost Voltage]-([Boost Voltage]*0.265))-12.2)/0.068"
                 */
                else if (!formula.StartsWith("-") && !formula.StartsWith("+") && !formula.StartsWith("*") &&
                    !formula.StartsWith("/") && !formula.StartsWith("^") && !formula.StartsWith("."))
                {
                    if (formula.StartsWith("("))
                        parens++;
                    else if (formula.StartsWith(")"))
                    {
                        if (--parens < 0)
                            throw new FormulaTokenizerException(ResXKeys.FormulaTokenizer_UnbalancedParentheses);
                    }
                    else if (formula.StartsWith(","))
                    {
                        // A bare comma separates function arguments, as in "log(-[x],10)".
                        tokens.Add(",");
                        formula = formula.Substring(1);
                        // Skipping the shared add below stops the comma from being added twice;
                        // e.g. "log(-[x],10)" yields "log(", "-", "[x]", ",", "10", ")".
                        continue;
                    }
                    else if (formula.StartsWith("tan(") || formula.StartsWith("cos(") || formula.StartsWith("sin(") || formula.StartsWith("int(") || formula.StartsWith("abs(") || formula.StartsWith("exp(") || formula.StartsWith("log("))
                    {
                        // The function name and its '(' form one token, e.g. "sin(" from
                        // "sin([x])", and count as an open parenthesis closed by a later ')'.
                        charsRead = 4;
                        parens++;
                    }
                    else if (formula.StartsWith("sqrt(") || formula.StartsWith("asin(") || formula.StartsWith("acos(") || formula.StartsWith("atan(") || formula.StartsWith("sign("))
                    {
                        charsRead = 5;
                        parens++;
                    }
                    else if (formula.StartsWith("rand(1)"))
                        charsRead = 7;
                    else
                        throw new FormulaTokenizerException(string.Format(ResXKeys.FormulaTokenizer_UnrecognizedToken, formula));
                }

                // Operators '-', '+', '*', '/', '^' and '.' reach here with charsRead still 1 and
                // become one-character tokens; other cases have set charsRead to the token's
                // length.
                tokens.Add(formula.Substring(0, charsRead));
                formula = formula.Substring(charsRead);
            }

            // Catches a formula such as "(1+2" whose opened parentheses are never closed.
            if (parens != 0)
                throw new FormulaTokenizerException(ResXKeys.FormulaTokenizer_UnbalancedParentheses);

            return tokens.ToArray();
        }
    }
}
