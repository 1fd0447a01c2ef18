/*
 * Keeps track of the players in a scene. CPlayerBase stores one account's identity and entry data
 * and leaves setup, scene start and teardown to subclass hooks. CPlayerMgr keeps these players in
 * a list keyed by account ID. CPlayerMgr.CreatePlayer asks the scene callback for a concrete
 * player, runs Init on it, and stores it only when the ID is new and Init succeeds. Lookups and
 * removal scan the list linearly.
 */
using System.Collections.Generic;
using System.Text;

namespace OBBENOR
{
    public abstract class CPlayerBase
    {
        protected bool m_bIsSelfAccount;
        protected CSceneBase m_pSceneBase;
        protected ulong m_qwAccountID;
        protected CUnitBase m_pControlUnitBase;
        protected CData m_oPlayerEnterSceneInfo;

        protected CPlayerBase() { }

        protected abstract bool _OnPlayerBeforeEnterScene();
        protected abstract void _UnInit();
        protected abstract void _OnStartScene();
        public void OnStartScene() { _OnStartScene(); }

        public void UnInit() { _UnInit(); }

        /// <summary>
        /// Stores the scene, flags, ID and entry data before calling _OnPlayerBeforeEnterScene, so
        /// the hook can already read them. The hook's result becomes Init's result.
        /// </summary>
        public bool Init(CSceneBase pSceneBase, bool bIsSelfAccount, ulong qwAccountID, CData oPlayerInfo)
        {
            m_pSceneBase = pSceneBase;
            m_bIsSelfAccount = bIsSelfAccount;
            m_qwAccountID = qwAccountID;
            m_oPlayerEnterSceneInfo = oPlayerInfo;
            return _OnPlayerBeforeEnterScene();
        }

        public void Profile(StringBuilder sb)
        {
            sb.AppendFormat("============= Account = {0} =================\n", m_qwAccountID);
            sb.AppendFormat("\tIsSelfAccount = {0}\n", m_bIsSelfAccount);
            sb.Append("\n");
        }

        public ulong AccountID { get { return m_qwAccountID; } }
        public bool IsSelfAccount { get { return m_bIsSelfAccount; } }
        public CUnitBase ControlUnitBase { get { return m_pControlUnitBase; } }
    }//CPlayerBase


    public class CPlayerMgr
    {
        CSceneBase m_pSceneBase;
        List<CPlayerBase> m_oVecPlayerBase = new List<CPlayerBase>();


        public CPlayerMgr(CSceneBase pSceneBase)
        {
            m_pSceneBase = pSceneBase;
        }

        /// <summary>
        /// Calls each player's UnInit but leaves every player in the list.
        /// </summary>
        public void UnInit()
        {
            for (int i = 0; i < m_oVecPlayerBase.Count; i++)
            {
                m_oVecPlayerBase[i].UnInit();
            }
        }


        /// <summary>
        /// Returns null in three cases: the account ID is already registered, the scene callback
        /// returns no player, or Init returns false. A player whose Init fails is not added, and
        /// UnInit is not called on it. The callback comes from the manager's own scene, while Init
        /// receives the pSceneBase argument.
        /// </summary>
        public CPlayerBase CreatePlayer(CSceneBase pSceneBase, bool bIsSelfAccount, ulong qwAccountID, CData oPlayerInfo)
        {
            if (GetPlayer(qwAccountID) != null)
            {
                return null;
            }
            CPlayerBase pNew = m_pSceneBase.SceneCallBack.CreatePlayer(bIsSelfAccount, qwAccountID);
            if (pNew == null)
            {
                return null;
            }

            if (!pNew.Init(pSceneBase, bIsSelfAccount, qwAccountID, oPlayerInfo))
            {
                return null;
            }
            m_oVecPlayerBase.Add(pNew);
            return pNew;
        }


        /// <summary>
        /// Returns null both when no player has the ID and when the stored player is not a T.
        /// </summary>
        public T GetPlayer<T>(ulong qwAccountID) where T : CPlayerBase, new()
        {
            return GetPlayer(qwAccountID) as T;
        }

        public CPlayerBase GetPlayer(ulong qwAccountID)
        {
            for (int i = 0; i < m_oVecPlayerBase.Count; i++)
            {
                if (m_oVecPlayerBase[i].AccountID == qwAccountID)
                {
                    return m_oVecPlayerBase[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Removes only the first match and does not call UnInit on the removed player.
        /// </summary>
        public bool RemovePlayer(ulong qwAccountID)
        {
            for (int i = 0; i < m_oVecPlayerBase.Count; i++)
            {
                if (m_oVecPlayerBase[i].AccountID == qwAccountID)
                {
                    m_oVecPlayerBase.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        public void Profile(StringBuilder sb)
        {
            sb.AppendFormat("*********************  Player ************************\n");
            for (int i = 0; i < m_oVecPlayerBase.Count; i++)
            {
                m_oVecPlayerBase[i].Profile(sb);
            }
        }

        /// <summary>
        /// Returns the internal list itself, so any change the caller makes to it changes the
        /// manager's contents.
        /// </summary>
        public List<CPlayerBase> GetAllPlayer()
        {
            return m_oVecPlayerBase;
        }
    }//CPlayerMgr
}
