/*
 * Stand-in for the native nav-mesh binding (a Detour library wrapper) that CNavDynamicBlockProxy
 * uses when the host hands in no NavWrapBase: an open flat plane with no obstacles. Heights are 0,
 * nothing blocks, a path is the straight segment from start to target, and agents added here move
 * straight towards their target at their speed on each _wrapUpdate(dt) and stop on it. Coordinates
 * are (x, height, z) as the proxy passes them.
 */
using System;
using System.Collections.Generic;

namespace OBBENOR
{
    public class DetourWrap : NavWrapBase
    {
        private class CAgent
        {
            public float m_fX;
            public float m_fZ;
            public float m_fTargetX;
            public float m_fTargetZ;
            public float m_fSpeed;
            public float m_fVelX;
            public float m_fVelZ;
            public bool m_bMoving;
        }

        private Dictionary<int, CAgent> m_oMapAgent = new Dictionary<int, CAgent>();
        private int m_nNextAgentID = 0;

        public override bool wrapLoadTileCache(string path, string navName)
        {
            return true;
        }

        public override bool wrapInitNavMesh(string navName)
        {
            return true;
        }

        public override bool _wrapSetPickExtend(float x, float y, float z)
        {
            return true;
        }

        /// <summary>
        /// Only x and z are kept: y, radius, height, the collision, avoidance and separation
        /// settings and both IDs are ignored, so agents here pass through each other, where a
        /// Detour crowd agent uses its radius and separation weight to steer around its neighbours.
        /// </summary>
        public override int _wrapAddAgent(CUnitBase unit, int sampleTypeNpc, float x, float y,
            float z, float radius = 3.0f, float height = 10.0f, int updateFlag = 31,
            float collisionQueryRange = 3.6f, float pathOptimizationRange = 9.0f,
            float separationWeight = 2.0f, float collisionResolveFactor = 0.7f,
            float collisionSlowdownFactor = 1.0f, float collisionSlowdownTime = 0.1f,
            int unitID = -1, int roleID = -1)
        {
            CAgent oAgent = new CAgent();
            oAgent.m_fX = x;
            oAgent.m_fZ = z;
            m_oMapAgent[m_nNextAgentID] = oAgent;
            return m_nNextAgentID++;
        }

        public override bool _wrapRemoveAgent(int idx, int unitID = -1, int roleID = -1)
        {
            return m_oMapAgent.Remove(idx);
        }

        public override bool _wrapStopAgent(int idx)
        {
            CAgent oAgent;
            if (!m_oMapAgent.TryGetValue(idx, out oAgent))
            {
                return false;
            }
            _Stop(oAgent);
            return true;
        }

        public override int _wrapSetMoveTarget(int idx, float x, float y, float z, bool adjust, bool findNearby)
        {
            CAgent oAgent;
            if (!m_oMapAgent.TryGetValue(idx, out oAgent))
            {
                return 0;
            }
            oAgent.m_fTargetX = x;
            oAgent.m_fTargetZ = z;
            oAgent.m_bMoving = true;
            return 1;
        }

        public override bool _wrapSetSpeed(int idx, float speed)
        {
            CAgent oAgent;
            if (!m_oMapAgent.TryGetValue(idx, out oAgent))
            {
                return false;
            }
            oAgent.m_fSpeed = speed;
            return true;
        }

        public override void _wrapGetSpeed(int idx, ref float speed)
        {
            CAgent oAgent;
            if (m_oMapAgent.TryGetValue(idx, out oAgent))
            {
                speed = oAgent.m_fSpeed;
            }
        }

        public override bool _wrapUpdate(float dt)
        {
            foreach (CAgent oAgent in m_oMapAgent.Values)
            {
                if (!oAgent.m_bMoving)
                {
                    continue;
                }
                float fDX = oAgent.m_fTargetX - oAgent.m_fX;
                float fDZ = oAgent.m_fTargetZ - oAgent.m_fZ;
                float fLeft = (float)Math.Sqrt(fDX * fDX + fDZ * fDZ);
                float fStep = oAgent.m_fSpeed * dt;
                if (fLeft <= fStep || fLeft <= 0f)
                {
                    oAgent.m_fX = oAgent.m_fTargetX;
                    oAgent.m_fZ = oAgent.m_fTargetZ;
                    _Stop(oAgent);
                    continue;
                }
                // Velocity jumps straight to full speed along the line to the target and drops to
                // zero on arrival, where a Detour crowd changes an agent's velocity by at most its
                // acceleration per update; _wrapSetAcceleration has an empty body here.
                oAgent.m_fVelX = fDX / fLeft * oAgent.m_fSpeed;
                oAgent.m_fVelZ = fDZ / fLeft * oAgent.m_fSpeed;
                oAgent.m_fX += fDX / fLeft * fStep;
                oAgent.m_fZ += fDZ / fLeft * fStep;
            }
            return true;
        }

        public override bool _wrapGetPosition(int idx, ref float px, ref float py, ref float pz, ref float vx, ref float vy, ref float vz)
        {
            CAgent oAgent;
            if (!m_oMapAgent.TryGetValue(idx, out oAgent))
            {
                return false;
            }
            px = oAgent.m_fX;
            py = 0f;
            pz = oAgent.m_fZ;
            vx = oAgent.m_fVelX;
            vy = 0f;
            vz = oAgent.m_fVelZ;
            return true;
        }

        public override bool _wrapSetPosition(int idx, float px, float py, float pz)
        {
            CAgent oAgent;
            if (!m_oMapAgent.TryGetValue(idx, out oAgent))
            {
                return false;
            }
            oAgent.m_fX = px;
            oAgent.m_fZ = pz;
            return true;
        }

        public override void _wrapSetAcceleration(int idx, float acceleration)
        {
        }

        public override int _wrapFindPath(float sx, float sy, float sz, float tx, float ty, float tz,
            ref float dis, bool needPath, float[] path, ref int pathCount, int sampleNpcType = 0,
            bool useHighPolyPick = true, int max_poly = 256, bool path_optimize = false)
        {
            dis = (float)Math.Sqrt((tx - sx) * (tx - sx) + (tz - sz) * (tz - sz));
            pathCount = 0;
            if (needPath && path != null && path.Length >= 6)
            {
                path[0] = sx;
                path[1] = 0f;
                path[2] = sz;
                path[3] = tx;
                path[4] = 0f;
                path[5] = tz;
                pathCount = 2;
            }
            return 1;
        }

        public override bool _wrapGet2DHeight(int sampleNpcType, float x, float y, ref float h, float sqrDistance = 0.0f)
        {
            h = 0f;
            return true;
        }

        public override bool _wrapHasBlock(int sampleNpcType, float x, float y, float h, float sqrDistance)
        {
            return false;
        }

        public override int _wrapCheckDiscreteLineMove(int sampleNpcType, float sx, float sy, float sz,
            double discreteSegmentDeltaX, double discreteSegmentDeltaY, int fromIndex, int toIndex)
        {
            return toIndex;
        }

        private static void _Stop(CAgent oAgent)
        {
            oAgent.m_bMoving = false;
            oAgent.m_fVelX = 0f;
            oAgent.m_fVelZ = 0f;
        }
    }
}
