/*
 * Registers a GM command that declares a uint and an int parameter, and runs it through CGMMgr by
 * command line. A valid line is expected to be parsed and executed with the user data and parsed
 * values. A line with a bad argument is expected to fail and return the declared parameter format.
 */
using Xunit;

namespace OBBENOR.Tests
{
    public class GMTests
    {
        private sealed class CAddItemGM : CGMFunc
        {
            private uint m_dwItemID;
            private int m_nCount;

            public override string GetGMFuncName()
            {
                return "AddItem";
            }

            protected override void _DefineParam()
            {
                DEFINE_PARAM("uint", "item");
                DEFINE_PARAM("int", "count");
            }

            /// <summary>
            /// Parses in declaration order. Because of &amp;&amp;, a failed item skips the count,
            /// and the false result is what makes Execute fail in the second test.
            /// </summary>
            protected override bool _ParseParam()
            {
                return PARSE_PARAM(out m_dwItemID) && PARSE_PARAM(out m_nCount);
            }

            protected override bool _Execute(object pUserData, string strParam, string[] oVecParam, out string strReturnMessage)
            {
                strReturnMessage = pUserData + " got " + m_nCount + " of " + m_dwItemID;
                return true;
            }
        }

        [Fact]
        public void RegisteredCommandRunsWithItsParsedParameters()
        {
            CGMMgr oMgr = new CGMMgr();
            oMgr.Init();
            Assert.True(oMgr.Register(new CAddItemGM()));

            string strMessage;
            // The lower-case name and comma-separated arguments are both accepted, and "hero"
            // reaches _Execute as pUserData.
            Assert.True(oMgr.Execute("hero", "additem 100, 5", out strMessage));
            Assert.Equal("hero got 5 of 100", strMessage);
        }

        [Fact]
        public void BadParameterReturnsTheCommandFormat()
        {
            CGMMgr oMgr = new CGMMgr();
            oMgr.Init();
            oMgr.Register(new CAddItemGM());

            string strMessage;
            Assert.False(oMgr.Execute("hero", "AddItem 100 five", out strMessage));
            // On failure the message lists each DEFINE_PARAM name with its type, in declaration
            // order.
            Assert.Equal("item:\"uint\", count:\"int\"", strMessage);
        }
    }
}
