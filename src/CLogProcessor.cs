/*
 * Writes log lines through log actors. Instance(name) gives the processor of a log name; its
 * lines go to a CFileLogActor writing <name>.log (OBBENOR.log for the empty name) in the working
 * directory. The caller's file, line and member are filled in by the compiler and lead each line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace OBBENOR
{
    public class CLogProcessor
    {
        public const string DEFAULT_LOG_NAME = "OBBENOR";

        private static Dictionary<string, ILogActor> s_oDicLogActor = new Dictionary<string, ILogActor>();

        private ILogActor m_pLogActor;
        private string m_strSource;

        private CLogProcessor(ILogActor pLogActor, string strSource)
        {
            m_pLogActor = pLogActor;
            m_strSource = strSource;
        }

        public static CLogProcessor Instance(string strName = "", [CallerFilePath] string strFile = "", [CallerLineNumber] int nLine = 0, [CallerMemberName] string strMember = "")
        {
            ILogActor pLogActor;
            lock (s_oDicLogActor)
            {
                if (!s_oDicLogActor.TryGetValue(strName, out pLogActor))
                {
                    pLogActor = new CFileLogActor((strName.Length == 0 ? DEFAULT_LOG_NAME : strName) + ".log");
                    s_oDicLogActor.Add(strName, pLogActor);
                }
            }
            return new CLogProcessor(pLogActor, Path.GetFileName(strFile.Replace('\\', '/')) + ":" + nLine + " " + strMember);
        }

        public void LOG_CRI(string strFormat, params object[] aArgs)
        {
            _Log(ELogLevel.ELL_CRI, strFormat, aArgs);
        }

        private void _Log(ELogLevel eLevel, string strFormat, object[] aArgs)
        {
            string strText = (aArgs == null || aArgs.Length == 0) ? strFormat : string.Format(strFormat, aArgs);
            lock (m_pLogActor)
            {
                m_pLogActor.Log(eLevel + " " + m_strSource + " " + strText);
            }
        }
    }
}
