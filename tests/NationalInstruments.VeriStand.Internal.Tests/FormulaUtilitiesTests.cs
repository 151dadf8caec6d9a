/*
 * Checks FormulaUtilities.TokenizeFormula on two valid formulas and on each kind of failure,
 * comparing the exception message with the ResXKeys text.
 */
using Xunit;

namespace NationalInstruments.VeriStand.Internal.Tests
{
    public class FormulaUtilitiesTests
    {
        [Fact]
        public void TokenizeFormula_SplitsChannelsFunctionsAndNumbers()
        {
            // Brackets keep a channel name with a space as one token, a function name keeps its
            // "(" as in "sqrt(", and "0,04" comes out as "0.04".
            Assert.Equal(new[] { "(", "[Boost Voltage]", "-", "12.2", ")", "/", "sqrt(", "[ai0]", ")", "*", "0.04" },
                FormulaUtilities.TokenizeFormula("([Boost Voltage]-12.2)/sqrt([ai0])*0,04"));
            // Here the comma separates log's arguments and stays its own "," token, and a leading
            // minus is a separate "-" token.
            Assert.Equal(new[] { "[CDAQ/ai3]", "-", "log(", "-", "[CDAQ/ai2]", ",", "10", ")", "+", "[gs]", "-", "0.04" },
                FormulaUtilities.TokenizeFormula("[CDAQ/ai3]-log(-[CDAQ/ai2],10)+[gs]-0.04"));
        }

        [Fact]
        public void TokenizeFormula_ChannelWithoutClosingBracket_Throws()
        {
            var ex = Assert.Throws<FormulaTokenizerException>(() => FormulaUtilities.TokenizeFormula("[ai0"));
            Assert.Equal(ResXKeys.FormulaTokenizer_UnbalancedSquareBrackets, ex.Message);
        }

        [Fact]
        public void TokenizeFormula_UnbalancedParentheses_Throws()
        {
            var ex = Assert.Throws<FormulaTokenizerException>(() => FormulaUtilities.TokenizeFormula("sin([ai0]"));
            Assert.Equal(ResXKeys.FormulaTokenizer_UnbalancedParentheses, ex.Message);
            // ")(" has as many closing parentheses as opening ones but still counts as unbalanced,
            // because one closes before any opens.
            ex = Assert.Throws<FormulaTokenizerException>(() => FormulaUtilities.TokenizeFormula(")([ai0]"));
            Assert.Equal(ResXKeys.FormulaTokenizer_UnbalancedParentheses, ex.Message);
        }

        [Fact]
        public void TokenizeFormula_UnknownToken_ThrowsWithRestOfFormula()
        {
            var ex = Assert.Throws<FormulaTokenizerException>(() => FormulaUtilities.TokenizeFormula("[ai0]+foo(1)"));
            // The message names the rest of the formula from the unrecognised token on, here
            // "foo(1)".
            Assert.Equal(string.Format(ResXKeys.FormulaTokenizer_UnrecognizedToken, "foo(1)"), ex.Message);
            Assert.Contains("foo(1)", ex.Message);
        }
    }
}
