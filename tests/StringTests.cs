/*
 * Checks StringUtility's argument and ID-range parsers and the Marshal dump format against literal
 * inputs. The dump goes through an IStringBuilder implementation that adds nothing of its own.
 */
using System.Collections.Generic;
using Xunit;

namespace OBBENOR.Tests
{
    public class StringTests
    {
        /// <summary>
        /// Adds nothing to IStringBuilder, so the dump test sees only the behaviour reached through
        /// that type.
        /// </summary>
        private class CTextBuilder : IStringBuilder
        {
        }

        [Fact]
        public void ParseParamSplitsOnSeparatorsAndUnquotes()
        {
            string[] astrArgs;
            // Commas, semicolons and a tab all act as separators here. Outer spaces are trimmed,
            // and the quoted "b c" stays one argument with its inner space.
            Assert.True(StringUtility.ParseParam(" a, \"b c\";\t42 ", out astrArgs));
            Assert.Equal(new[] { "a", "b c", "42" }, astrArgs);
            // a bracket inside quotes is text
            Assert.True(StringUtility.ParseParam("\"x)\", 1", out astrArgs));
            Assert.Equal(new[] { "x)", "1" }, astrArgs);
        }

        [Fact]
        public void ParseRangeIDExpandsRangesAndRefusesBadNumbers()
        {
            List<uint> oVecID;
            // The range 1-3 expands inclusively to 1, 2, 3, and the single ID 7 follows in input
            // order.
            Assert.True(StringUtility.ParseRangeID("1-3, 7", out oVecID));
            Assert.Equal(new uint[] { 1, 2, 3, 7 }, oVecID);
            // A bound that is not a number, or a range with two dashes, makes the whole parse
            // return false.
            Assert.False(StringUtility.ParseRangeID("1-x", out oVecID));
            Assert.False(StringUtility.ParseRangeID("1-2-3", out oVecID));
        }

        [Fact]
        public void StringBuilderDumpsAListAndADictionary()
        {
            var sb = new CTextBuilder();
            // Each collection dumps as [count] followed by its items in brackets. The dictionary
            // entry appears as {k,True} and a null item as null. Nothing separates the calls
            // except the explicit space.
            sb.Marshal((object)new List<int> { 1, 2, 3 });
            sb.Marshal(" ");
            sb.Marshal((object)new Dictionary<string, bool> { { "k", true } });
            sb.Marshal((object)new List<string> { "a", null });
            Assert.Equal("[3](1,2,3) [1]({k,True})[2](a,null)", sb.ToString());
        }
    }
}
