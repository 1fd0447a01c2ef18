/*
 * Defines a log sink whose base form discards the text and reports failure, and a subclass that
 * appends each line to a UTF-8 file, prefixed with the local time.
 */
using System;
using System.Text;
using System.IO;

namespace OBBENOR
{
    public class ILogActor
    {
        public virtual Boolean Log(string strLogText)
        {
            return false;
        }
        public virtual string GetName()
        {
            return "defaultname";
        }
        public virtual void UnInit()
        {

        }
    }
    public class CFileLogActor : ILogActor
    {
        private StreamWriter m_write;
        public CFileLogActor(string fileName)
        {
            // The true argument appends to an existing file instead of overwriting it.
            m_write = new StreamWriter(fileName, true, Encoding.UTF8);
            // Flushed on every write, so lines reach the file without waiting for UnInit.
            m_write.AutoFlush = true;
        }

        public override string GetName()
        {
            return "FileActor";
        }

        public override bool Log(string strLogText)
        {
            m_write.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:ffff ") + strLogText);
            return true;
        }

        public override void UnInit()
        {
            m_write.Close();
            m_write.Dispose();
        }
    }
}
