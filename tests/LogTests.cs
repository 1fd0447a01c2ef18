/*
 * Writes a critical log line carrying a fresh token, then reads the default log file back and
 * expects the line with its level, source file, method and formatted text.
 */
using System;
using System.IO;
using Xunit;

namespace OBBENOR.Tests
{
    public class LogTests
    {
        [Fact]
        public void LogCriEndsUpAsALineInTheLogFile()
        {
            string strToken = Guid.NewGuid().ToString("N");
            CLogProcessor.Instance().LOG_CRI("x {0} {1}", 1, strToken);

            string strPath = CLogProcessor.DEFAULT_LOG_NAME + ".log";
            // FileShare.ReadWrite lets the open succeed while another handle still has the file
            // open for writing.
            using (var oReader = new StreamReader(new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Contains("ELL_CRI LogTests.cs:13 LogCriEndsUpAsALineInTheLogFile x 1 " + strToken, oReader.ReadToEnd());
            }
        }
    }
}
