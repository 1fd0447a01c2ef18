/*
 * Provides the base for named admin commands and a registry that runs them from a line of text.
 * CGMMgr.Execute splits the line into a command name and its parameter text, looks the command up
 * case-insensitively and calls CGMFunc.Execute. That method resets the parameter cursor, lets the
 * subclass's _ParseParam pull values in order through the PARSE_PARAM overloads, and calls
 * _Execute only if every pull succeeded. Subclasses declare their parameters in _DefineParam,
 * which the base constructor calls, and each declaration extends a readable command format string,
 * which a failed parse returns as the message.
 */
using System;
using System.Collections.Generic;

namespace OBBENOR
{
    abstract public class CGMFunc
    {
        public CGMFunc()
        {
            // The subclass constructor body has not run yet, though field initializers of both
            // classes have, so m_strCommandFormat is already an empty string here.
            _DefineParam();
        }

        public bool Execute(object pUserData, string strParam, string[] oVecParam, out string strReturnMessage)
        {
            strReturnMessage = "";
            // Reset on each call so _ParseParam always starts from the first parameter, even when
            // a command object is reused.
            m_dwCurParamPos = 0;
            m_oVecParam = oVecParam;
            // A parse failure returns false with the command format as the message and skips _Execute.
            if (false == _ParseParam())
            {
                strReturnMessage = m_strCommandFormat;
                return false;
            }
            else
            {
                return _Execute(pUserData, strParam, m_oVecParam, out strReturnMessage);
            }
        }

        // 返回GM指令的名字
        public abstract string GetGMFuncName();
        // 解析参数是否正确
        protected abstract bool _ParseParam();
        // 声明参数
        protected abstract void _DefineParam();
        protected abstract bool _Execute(object pUserData, string strParam, string[] oVecStringParam, out string strReturnMessage);
        public void DEFINE_PARAM(string strType, string strVariableName)
        {
            if (0 < m_strCommandFormat.Length)
            {
                m_strCommandFormat += ", ";
            }
            // Builds comma-separated entries; declaring ("int","count") and then ("string","name")
            // gives count:"int", name:"string".
            m_strCommandFormat += strVariableName + ":\"" + strType + "\"";
        }

        protected bool PARSE_PARAM(out string Variable)
        {
            Variable = "";
            // Fails once all parameters are consumed; with 2 parameters, cursor values 0 and 1
            // succeed and 2 fails.
            if (m_oVecParam.Length < (m_dwCurParamPos + 1))
            {
                return false;
            }
            Variable = m_oVecParam[m_dwCurParamPos++];
            return true;
        }

        protected bool PARSE_PARAM(out bool Variable)
        {
            Variable = false;
            if (m_oVecParam.Length < (m_dwCurParamPos + 1))
            {
                return false;
            }
            try
            {
                // Reads an integer and maps any non-zero value to true, so "1" and "-3" give true,
                // "0" gives false, and text such as "true" fails.
                Variable = int.Parse(m_oVecParam[m_dwCurParamPos++]) != 0;
            }
            catch (Exception)
            {
                // The cursor was already advanced before Parse threw, so the bad value counts as
                // consumed; the numeric overloads below behave the same way.
                return false;
            }

            return true;
        }

        protected bool PARSE_PARAM(out UInt16 Variable)
        {
            Variable = 0;
            if (m_oVecParam.Length < (m_dwCurParamPos + 1))
            {
                return false;
            }
            try
            {
                // Out-of-range text fails here, so "70000" or "-1" makes this overload return
                // false.
                Variable = UInt16.Parse(m_oVecParam[m_dwCurParamPos++]);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        protected bool PARSE_PARAM(out Int32 Variable)
        {
            Variable = 0;
            if (m_oVecParam.Length < (m_dwCurParamPos + 1))
            {
                return false;
            }
            try
            {
                Variable = Int32.Parse(m_oVecParam[m_dwCurParamPos++]);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        protected bool PARSE_PARAM(out UInt32 Variable)
        {
            Variable = 0;
            if (m_oVecParam.Length < (m_dwCurParamPos + 1))
            {
                return false;
            }
            try
            {
                Variable = UInt32.Parse(m_oVecParam[m_dwCurParamPos++]);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        protected bool PARSE_PARAM(out UInt64 Variable)
        {
            Variable = 0;
            if (m_oVecParam.Length < (m_dwCurParamPos + 1))
            {
                return false;
            }
            try
            {
                Variable = UInt64.Parse(m_oVecParam[m_dwCurParamPos++]);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        protected bool PARSE_PARAM(out float Variable)
        {
            Variable = 0.0F;
            if (m_oVecParam.Length < (m_dwCurParamPos + 1))
            {
                return false;
            }
            try
            {
                // Parsed with the current thread culture, so whether "1.5" or "1,5" is accepted
                // depends on the machine's settings.
                Variable = float.Parse(m_oVecParam[m_dwCurParamPos++]);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        protected bool PARSE_PARAM(out double Variable)
        {
            Variable = 0.0F;
            if (m_oVecParam.Length < (m_dwCurParamPos + 1))
            {
                return false;
            }
            try
            {
                Variable = double.Parse(m_oVecParam[m_dwCurParamPos++]);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        private string[] m_oVecParam;
        // 当前解析到的参数的位置
        private UInt32 m_dwCurParamPos = 0;
        private string m_strCommandFormat = "";
    }

    //GM指令管理类
    public class CGMMgr
    {
        public Boolean Init()
        {
            // Init and UnInit both just empty the registry, so Init drops any commands registered
            // earlier.
            UnInit();
            return true;
        }

        public void UnInit()
        {
            m_oMapGMFunc.Clear();
        }

        public Boolean Register(CGMFunc pGMFunc)
        {
            if (pGMFunc == null)
            {
                return false;
            }

            // Names are stored trimmed and lower-cased, so " Kick " and "kick" collide and the
            // second registration fails.
            string strGMName = pGMFunc.GetGMFuncName().Trim().ToLower();
            // 如果已经存在指令，则注册失败
            if (null != _GetGMFunc(strGMName))
            {
                return false;
            }
            // 添加指令
            m_oMapGMFunc[strGMName] = pGMFunc;
            return true;
        }

        //执行外部指令    
        public Boolean Execute(object pUserData, string strMessage, out string strReturnMessage)
        {
            //消息设为无返回
            strReturnMessage = "";
            string strCommand;
            string _sMessage = strMessage;
            // For the input "AddItem 100 5", the command is "AddItem" and strParam is " 100 5",
            // keeping its leading space; with no space in the input, strParam is empty.
            _sMessage = _sMessage.Trim();
            int index = _sMessage.IndexOf(' ');
            if (index < 0)
            {
                index = _sMessage.Length;
            }
            strCommand = _sMessage.Substring(0, index);
            string strParam;
            strParam = _sMessage.Substring(index);
            string[] vecParam;
            StringUtility.ParseParam(strParam, out vecParam);
            // 找此指令
            CGMFunc pGMFunc = _GetGMFunc(strCommand);
            // An unknown command returns false with an empty return message.
            if (null == pGMFunc)
            {
                return false;
            }

            return pGMFunc.Execute(pUserData, strParam, vecParam, out strReturnMessage);
        }

        private CGMFunc _GetGMFunc(string strFuncName)
        {
            // Normalized the same way as in Register, which makes command lookup case-insensitive.
            string strGMName = strFuncName.Trim().ToLower();
            CGMFunc pGMFunc = null;
            // 如果没有此指令
            if (m_oMapGMFunc.TryGetValue(strGMName, out pGMFunc) == false)
            {
                return null;
            }

            return pGMFunc;
        }

        public CGMFunc GetGMFunc(string strFuncName)
        {
            return _GetGMFunc(strFuncName);
        }

        private Dictionary<string, CGMFunc> m_oMapGMFunc = new Dictionary<string, CGMFunc>();
    }
}
