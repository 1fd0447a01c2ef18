/*
 * Routes navigation and blocking queries from game code to a replaceable navigation-mesh wrapper.
 * NavWrapBase declares every call with do-nothing defaults. CNavDynamicBlockProxy keeps one static
 * wrapper, set by its constructor, and all its static forwarding methods use that wrapper. Its
 * CDynamicBlockProxy overrides divide game coordinates by 100, then check heights, blocks and
 * stepped line moves through those forwarders, and multiply path points back by 100. An instance
 * must be constructed before any static forwarder is called, because until then the wrapper field
 * is null.
 */
namespace OBBENOR
{
  using System.Collections.Generic;

  /// <summary>
  /// Base for navigation back ends. Every member is virtual and returns false or 0, or leaves its
  /// ref arguments untouched, so a subclass overrides only the calls it supports and the rest
  /// report failure.
  /// </summary>
  public class NavWrapBase
  {
    public virtual bool wrapLoadTileCache(string path, string navName)
    {
      return false;
    }
    public virtual bool wrapInitNavMesh(string navName)
    {
      return false;
    }
    public virtual bool _wrapChangeAgentFlags(int idx, int updateFlag)
    {
      return false;
    }
    public virtual int _wrapAddAgent(CUnitBase unit, int sampleTypeNpc, float x, float y,
        float z, float radius = 3.0f, float height = 10.0f, int updateFlag = 31,
        float collisionQueryRange = 3.6f, float pathOptimizationRange = 9.0f,
        float separationWeight = 2.0f, float collisionResolveFactor = 0.7f,
        float collisionSlowdownFactor = 1.0f, float collisionSlowdownTime = 0.1f,
        int unitID = -1, int roleID = -1)
    {
      return 0;
    }
    public virtual bool _wrapRemoveAgent(int idx, int unitID = -1, int roleID = -1)
    {
      return false;
    }
    public virtual bool _wrapStopAgent(int idx)
    {
      return false;
    }
    public virtual int _wrapSetMoveTarget(int idx, float x, float y, float z, bool adjust, bool findNearby)
    {
      return 0;
    }
    public virtual bool _wrapSetSpeed(int idx, float speed)
    {
      return false;
    }

    /// <summary>
    /// The base leaves speed as it is, so callers get back the value they passed in.
    /// </summary>
    public virtual void _wrapGetSpeed(int idx, ref float speed)
    {

    }

    public virtual bool _wrapSetAgentRadius(int idx, float radius)
    {
      return false;
    }
    public virtual void _wrapGetAgentRadius(int idx, ref float radius)
    {
    }
    public virtual bool _wrapUpdate(float dt)
    {
      return false;
    }
    public virtual bool _wrapSetPickExtend(float x, float y, float z)
    {
      return false;
    }
    public virtual bool _wrapGetPosition(int idx, ref float px, ref float py, ref float pz, ref float vx, ref float vy, ref float vz)
    {
      return false;
    }
    public virtual bool _wrapSetPosition(int idx, float px, float py, float pz)
    {
      return false;
    }

    public virtual void _wrapSetAcceleration(int idx, float acceleration)
    {

    }

    public virtual bool _wrapAddCylinderObstacle(ref int obstacleRef, int sampleNpcType,
        float px, float py, float pz, float radius = 3.0f, float height = 10.0f)
    {
      return false;
    }
    public virtual bool _wrapAddBoxObstacle(ref int obstancleRef, int sampleNpcType,
        float px, float py, float pz, float halfExtentX, float halfExtentY, float halfExtentZ,
        float yRadians)
    {
      return false;
    }
    public virtual bool _wrapRemoveObstacle(int obstancleRef)
    {
      return false;
    }
    public virtual void _wrapSetEnable(int idx, bool bEnable)
    {
    }
    /// <summary>
    /// The base returns 0 and leaves dis and pathCount as they were passed.
    /// </summary>
    public virtual int _wrapFindPath(float sx, float sy, float sz, float tx, float ty, float tz,
          ref float dis, bool needPath, float[] path, ref int pathCount, int sampleNpcType = 0,
          bool useHighPolyPick = true, int max_poly = 256, bool path_optimize = false)
    {
      return 0;
    }
    public virtual bool _wrapGet2DHeight(int sampleNpcType, float x, float y, ref float h, float sqrDistance = 0.0f)
    {
      return false;
    }
    public virtual bool _wrapHasBlock(int sampleNpcType, float x, float y, float h, float sqrDistance)
    {
      return false;
    }

    public virtual int _wrapCheckDiscreteLineMove(int sampleNpcType, float sx, float sy, float sz,
        double discreteSegmentDeltaX, double discreteSegmentDeltaY, int fromIndex, int toIndex)
    {
      return 0;
    }
    public virtual int _wrapRayCast(int sampleNpcType, float sx, float sy, float sz,
        float tx, float ty, float tz, ref float hitx, ref float hity, ref float hitz,
        bool useSlope = false)
    {
      return 0;
    }
    public virtual bool _wrapSetObstacleAvoidParams(int idx, float weightDesVel = 2.0f,
        float weightCurVel = 0.75f, float weightSide = 0.75f, float weightToi = 2.5f,
        float velBias = 0.4f, float horizTime = 2.5f)
    {
      return false;
    }
  }
  /// <summary>
  /// Blocking proxy that answers movement and height questions by asking a navigation mesh through
  /// m_navWrap.
  /// </summary>
  public class CNavDynamicBlockProxy : CDynamicBlockProxy
  {
    private CSceneBase m_pSceneBase;

    /// <summary>
    /// The static forwarders below share m_navWrap, so they act on whichever wrapper the most
    /// recent constructor installed. Called before any instance exists, they throw
    /// NullReferenceException.
    /// </summary>
    public static bool LoadTileCache(string path, string navName)
    {
      return m_navWrap.wrapLoadTileCache(path, navName);
    }

    public static bool InitNavMesh(string navName)
    {
      return m_navWrap.wrapInitNavMesh(navName);
    }

    public static bool _ChangeAgentFlags(int idx, int updateFlag)
    {
      return m_navWrap._wrapChangeAgentFlags(idx, updateFlag);
    }

    public static int _AddAgent(CUnitBase unit, int sampleTypeNpc, float x, float y, float z, float radius = 3.0f, float height = 10.0f, int updateFlag = 31, float collisionQueryRange = 3.6f, float pathOptimizationRange = 9.0f, float separationWeight = 2.0f, float collisionResolveFactor = 0.7f, float collisionSlowdownFactor = 1.0f, float collisionSlowdownTime = 0.1f, int unitID = -1, int roleID = -1)
    {
      return m_navWrap._wrapAddAgent(unit, sampleTypeNpc, x, y, z, radius, height, updateFlag,
          collisionQueryRange, pathOptimizationRange, separationWeight,
          collisionResolveFactor, collisionSlowdownFactor,
          collisionSlowdownTime, unitID, roleID);
    }

    public static bool _RemoveAgent(int idx, int unitID = -1, int roleID = -1)
    {
      return m_navWrap._wrapRemoveAgent(idx, unitID, roleID);
    }

    public static bool _StopAgent(int idx)
    {
      return m_navWrap._wrapStopAgent(idx);
    }

    public static int _SetMoveTarget(int idx, float x, float y, float z, bool adjust, bool findNearby)
    {
      return m_navWrap._wrapSetMoveTarget(idx, x, y, z, adjust, findNearby);
    }

    public static bool _SetSpeed(int idx, float speed)
    {
      return m_navWrap._wrapSetSpeed(idx, speed);
    }

    public static void _GetSpeed(int idx, ref float speed)
    {
      m_navWrap._wrapGetSpeed(idx, ref speed);
    }

    public static bool _SetAgentRadius(int idx, float radius)
    {
      return m_navWrap._wrapSetAgentRadius(idx, radius);
    }
    public static void _GetAgentRadius(int idx, ref float radius)
    {
      m_navWrap._wrapGetAgentRadius(idx, ref radius);
    }
    public static bool _Update(float dt)
    {
      return m_navWrap._wrapUpdate(dt);
    }
    public static bool _SetPickExtend(float x, float y, float z)
    {
      return m_navWrap._wrapSetPickExtend(x, y, z);
    }
    public static bool _GetPosition(int idx, ref float px, ref float py, ref float pz, ref float vx, ref float vy, ref float vz)
    {
      return m_navWrap._wrapGetPosition(idx, ref px, ref py, ref pz, ref vx, ref vy, ref vz);
    }
    public static bool _SetPosition(int idx, float px, float py, float pz)
    {
      return m_navWrap._wrapSetPosition(idx, px, py, pz);
    }

    public static void _SetAcceleration(int idx, float acceleration)
    {
      m_navWrap._wrapSetAcceleration(idx, acceleration);
    }

    /// <summary>
    /// obstacleRef is passed by reference so the wrapper can write back the handle that
    /// _RemoveObstacle takes.
    /// </summary>
    public static bool _AddCylinderObstacle(ref int obstacleRef, int sampleNpcType, float px, float py, float pz, float radius = 3.0f, float height = 10.0f)
    {
      return m_navWrap._wrapAddCylinderObstacle(ref obstacleRef, sampleNpcType, px, py, pz, radius, height);
    }
    public static bool _AddBoxObstacle(ref int obstancleRef, int sampleNpcType, float px, float py, float pz, float halfExtentX, float halfExtentY, float halfExtentZ, float yRadians)
    {
      return m_navWrap._wrapAddBoxObstacle(ref obstancleRef, sampleNpcType, px, py, pz,
          halfExtentX, halfExtentY, halfExtentZ, yRadians);
    }
    public static bool _RemoveObstacle(int obstancleRef)
    {
      return m_navWrap._wrapRemoveObstacle(obstancleRef);
    }
    public static void _SetEnable(int idx, bool bEnable)
    {
      m_navWrap._wrapSetEnable(idx, bEnable);
    }
    /// <summary>
    /// Static, so one wrapper serves every instance and every static caller. Each new instance
    /// overwrites it.
    /// </summary>
    static NavWrapBase m_navWrap;
    /// <summary>
    /// Path buffer reused by AdientNavigate: room for 256 points of three floats each, overwritten
    /// on every call.
    /// </summary>
    float[] m_path = new float[256 * 3];

    public static int _FindPath(float sx, float sy, float sz, float tx, float ty, float tz,
      ref float dis, bool needPath, float[] path, ref int pathCount, int sampleNpcType = 0,
      bool useHighPolyPick = true, int max_poly = 256, bool path_optimize = false)
    {
      return m_navWrap._wrapFindPath(sx, sy, sz, tx, ty, tz, ref dis, needPath, path,
          ref pathCount, sampleNpcType, useHighPolyPick, max_poly, path_optimize);
    }
    /// <summary>
    /// SAMPLE_POLYNPC_SUPERNPC is answered here without asking the wrapper: for that type every
    /// point has height 0 and the lookup always succeeds.
    /// </summary>
    public static bool _Get2DHeight(int sampleNpcType, float x, float y, ref float h, float sqrDistance = 0.0f)
    {
      if ((int)sampleNpcType == (int)CNavDynamicBlockProxy.SampleNpcType.SAMPLE_POLYNPC_SUPERNPC)
      {
        h = 0;
        return true;
      }
      else
      {
        return m_navWrap._wrapGet2DHeight(sampleNpcType, x, y, ref h, sqrDistance);
      }
    }
    /// <summary>
    /// Super NPCs are never blocked; other types ask the wrapper. This is private and is reached
    /// through the public HasBlock overloads, which scale the coordinates first.
    /// </summary>
    static bool _HasBlock(int sampleNpcType, float x, float y, float h, float sqrDistance)
    {
      if ((int)sampleNpcType == (int)CNavDynamicBlockProxy.SampleNpcType.SAMPLE_POLYNPC_SUPERNPC)
      {
        return false;
      }
      return m_navWrap._wrapHasBlock(sampleNpcType, x, y, h, sqrDistance);
    }
    static int _CheckDiscreteLineMove(int sampleNpcType, float sx, float sy, float sz, double discreteSegmentDeltaX, double discreteSegmentDeltaY, int fromIndex, int toIndex)
    {
      return m_navWrap._wrapCheckDiscreteLineMove(sampleNpcType, sx, sy, sz, discreteSegmentDeltaX, discreteSegmentDeltaY, fromIndex, toIndex);
    }
    public static int _RayCast(int sampleNpcType, float sx, float sy, float sz, float tx, float ty, float tz, ref float hitx, ref float hity, ref float hitz, bool useSlope = false)
    {
      return m_navWrap._wrapRayCast(sampleNpcType, sx, sy, sz, tx, ty, tz, ref hitx, ref hity, ref hitz, useSlope);
    }
    public static bool _SetObstacleAvoidParams(int idx, float weightDesVel = 2.0f, float weightCurVel = 0.75f, float weightSide = 0.75f, float weightToi = 2.5f, float velBias = 0.4f, float horizTime = 2.5f)
    {
      return m_navWrap._wrapSetObstacleAvoidParams(idx, weightDesVel, weightCurVel,
            weightSide, weightToi, velBias, horizTime);
    }
    /// <summary>
    /// Sample types are passed to the nav calls as plain ints. Only SAMPLE_POLYNPC_SUPERNPC (4)
    /// gets special handling here, in _Get2DHeight and _HasBlock.
    /// </summary>
    public enum SampleNpcType
    {
      SAMPLE_POLYNPC_INVALID = 0,
      SAMPLE_POLYNPC_PLAYER,
      SAMPLE_POLYNPC_NPC,
      SAMPLE_POLYNPC_UNRESTRAINED,
      SAMPLE_POLYNPC_SUPERNPC,
    };

    public CNavDynamicBlockProxy(CSceneBase pSceneBase, NavWrapBase navWrap)
    {
      m_pSceneBase = pSceneBase;
      // A null navWrap falls back to a new DetourWrap.
      if (navWrap != null)
      {
        m_navWrap = navWrap;
      }
      else
      {
        m_navWrap = new DetourWrap();
      }
    }

    /// <summary>
    /// Installs the fixed pick extents 2, 15 and 2 on the current wrapper.
    /// </summary>
    public static void SetDefaultPickExtend()
    {
      _SetPickExtend(2, 15, 2);
    }

    /// <summary>
    /// Asks only for the path length: needPath is false and no buffer is passed, so dis carries the
    /// result and the return value is the wrapper's status.
    /// </summary>
    public static int FindPathDistance(float sx, float sy, float sz, float tx, float ty, float tz, ref float dis, SampleNpcType sampleNpcType = SampleNpcType.SAMPLE_POLYNPC_INVALID, bool useHighPolyPick = true)
    {
      float[] path = null;
      int pathCount = 0;
      return _FindPath(sx, sy, sz, tx, ty, tz, ref dis, false, path, ref pathCount, (int)sampleNpcType, useHighPolyPick);
    }
    /// <summary>
    /// Converts game units to nav units by dividing by 100 and subtracting the scene offset divided
    /// by 10. For example, fX 1500 with an X offset of 20 gives 15 - 2 = 13. Returns float.MaxValue
    /// when no height is found or the point is blocked.
    /// </summary>
    public override float Get3DRectHeight(int nSampleNpcType, float fX, float fY)
    {
      float h = 0.0f;
      float x = fX / 100.0f - m_pSceneBase._GetSceneXOffset() / 10;
      float y = fY / 100.0f - m_pSceneBase._GetSceneYOffset() / 10;

      if (!_Get2DHeight(nSampleNpcType, x, y, ref h))
      {
        h = float.MaxValue;
      }
      else if (_HasBlock(nSampleNpcType, x, y, h, 0))
      {
        h = float.MaxValue;
      }
      return h;
    }
    /// <summary>
    /// True when the air height is more than 0.01 below the ground height. A point with no ground
    /// or with a block has height float.MaxValue, so it counts as under ground for any finite air
    /// height.
    /// </summary>
    public override bool IsUnderGrounded(int nSampleNpcType, float fX, float fY, float fAirHeight)
    {
      return fAirHeight + 0.01 < Get3DRectHeight(nSampleNpcType, fX, fY);
    }
    /// <summary>
    /// Every position reports Normal ground; the unit and the coordinates are ignored.
    /// </summary>
    public override LevelEditor.LevelEditorBlock.GroundType GetGroundType(CUnitBase pUnit, float fX, float fY)
    {
      return LevelEditor.LevelEditorBlock.GroundType.Normal;
    }
    /// <summary>
    /// Walks from roPosFrom along fDirection in steps of fMinCheckDistance and returns the farthest
    /// reachable point in roPosTo. roPosTo is first set to the full-distance end point, which
    /// callers get back when the step is not positive and the method returns false.
    /// </summary>
    public override bool GetMaxLineMove(int nSampleNpcType, CFloatVector2 roPosFrom, float fAirHeight, float fDirection, float fDistance, out CFloatVector2 roPosTo, float fMinCheckDistance)
    {
      roPosTo.m_fX = (float)(roPosFrom.m_fX + fDistance * BlockDefine.Cos(fDirection));
      roPosTo.m_fY = (float)(roPosFrom.m_fY + fDistance * BlockDefine.Sin(fDirection));
      if (fMinCheckDistance <= 0)
      {
        return false;
      }

      // Per-step offsets. toIndex counts whole steps only, so a move of 250 with step 100 has
      // toIndex 2 and the last 50 is not sampled.
      double discreteSegmentDeltaX = fMinCheckDistance * BlockDefine.Cos(fDirection);
      double discreteSegmentDeltaY = fMinCheckDistance * BlockDefine.Sin(fDirection);
      int toIndex = (int)(fDistance / fMinCheckDistance);
      int checkToIndex = CheckDiscreteLineMove(nSampleNpcType, roPosFrom.m_fX, roPosFrom.m_fY,
          fAirHeight, discreteSegmentDeltaX, discreteSegmentDeltaY, 0, toIndex);
      // The full end point is kept when every step passed and the end point is either unblocked or
      // not below ground.
      if (checkToIndex == toIndex)
      {
        if (!HasBlock(nSampleNpcType, roPosTo.m_fX, roPosTo.m_fY, fAirHeight) ||
            !IsUnderGrounded(nSampleNpcType, roPosTo.m_fX, roPosTo.m_fY, fAirHeight))
        {
          return true;
        }
      }
      // Otherwise the result is clamped to the last step the check reached. An index of 0 or less
      // keeps the start point, and index 1 moves exactly one step by the two deltas. Both branches
      // return true.
      if (checkToIndex <= 0)
      {
        roPosTo = roPosFrom;
      }
      else
      {
        roPosTo.m_fX = (float)(roPosFrom.m_fX + discreteSegmentDeltaX * checkToIndex);
        roPosTo.m_fY = (float)(roPosFrom.m_fY + discreteSegmentDeltaY * checkToIndex);
      }
      return true;
    }
    /// <summary>
    /// Uses the same stepping as the direction overload, but the direction and length come from the
    /// two points and roPosTo is updated in place. roPosTo stays unchanged when the full move
    /// passes. The method returns false only for a non-positive step.
    /// </summary>
    public override bool GetMaxLineMove(int nSampleNpcType, ref CFloatVector2 roPosFrom, float fAirHeight, ref CFloatVector2 roPosTo, float fMinCheckDistance)
    {
      if (fMinCheckDistance <= 0)
      {
        return false;
      }
      float fAngle = BlockDefine.GetAngle(ref roPosFrom, ref roPosTo);
      double discreteSegmentDeltaX = fMinCheckDistance * BlockDefine.Cos(fAngle);
      double discreteSegmentDeltaY = fMinCheckDistance * BlockDefine.Sin(fAngle);
      int toIndex = (int)(BlockDefine.Distance(ref roPosFrom, ref roPosTo) / fMinCheckDistance);
      int checkToIndex = CheckDiscreteLineMove(nSampleNpcType, roPosFrom.m_fX, roPosFrom.m_fY,
          fAirHeight, discreteSegmentDeltaX, discreteSegmentDeltaY, 0, toIndex);
      if (checkToIndex == toIndex)
      {
        if (!HasBlock(nSampleNpcType, roPosTo.m_fX, roPosTo.m_fY, fAirHeight) ||
            !IsUnderGrounded(nSampleNpcType, roPosTo.m_fX, roPosTo.m_fY, fAirHeight))
        {
          return true;
        }
      }
      if (checkToIndex <= 0)
      {
        roPosTo = roPosFrom;
      }
      else
      {
        roPosTo.m_fX = (float)(roPosFrom.m_fX + discreteSegmentDeltaX * checkToIndex);
        roPosTo.m_fY = (float)(roPosFrom.m_fY + discreteSegmentDeltaY * checkToIndex);
      }
      return true;
    }

    /// <summary>
    /// Scales game coordinates by 1/100 before asking the wrapper; fHeight is passed as given.
    /// </summary>
    public override bool HasBlock(int nSampleNpcType, ref CFloatVector2 roPos, float fHeight)
    {
      return HasBlock(nSampleNpcType, roPos.m_fX, roPos.m_fY, fHeight);
    }

    public override bool HasBlock(int nSampleNpcType, float fX, float fY, float fHeight)
    {
      return _HasBlock(nSampleNpcType, fX / 100.0f, fY / 100.0f, fHeight, 0);
    }

    /// <summary>
    /// The wrapper takes the air height second and the scaled game Y third. This matches
    /// AdientNavigate, which reads the first and third components of each nav point as the 2D
    /// position. The step offsets are scaled by 1/100 too. Callers compare the result with toIndex
    /// as the last step index that passed.
    /// </summary>
    public override int CheckDiscreteLineMove(int nSampleNpcType, float fPosXFrom, float fPosYFrom, float fAirHeight, double fDiscreteSegmentDeltaX, double fDiscreteSegmentDeltaY, int nFromIndex, int nToIndex)
    {
      return _CheckDiscreteLineMove(nSampleNpcType, fPosXFrom / 100.0f, fAirHeight, fPosYFrom / 100.0f, fDiscreteSegmentDeltaX / 100.0, fDiscreteSegmentDeltaY / 100.0, nFromIndex, nToIndex);
    }
    /// <summary>
    /// Answers whether the whole straight move is possible, without changing either point. It fails
    /// early when the step is not positive, or when the destination is both blocked and under
    /// ground.
    /// </summary>
    public override bool CheckLineMove(int nSampleNpcType, CFloatVector2 roPosFrom, float fAirHeight, CFloatVector2 roPosTo, float fMinCheckDistance, bool bNotCheckFrom)
    {
      if (fMinCheckDistance <= 0)
      {
        return false;
      }
      if (HasBlock(nSampleNpcType, ref roPosTo, fAirHeight) && IsUnderGrounded(nSampleNpcType, roPosTo.m_fX, roPosTo.m_fY, fAirHeight))
      {
        return false;
      }
      float fAngle = BlockDefine.GetAngle(ref roPosFrom, ref roPosTo);
      double discreteSegmentDeltaX = fMinCheckDistance * BlockDefine.Cos(fAngle);
      double discreteSegmentDeltaY = fMinCheckDistance * BlockDefine.Sin(fAngle);
      int toIndex = (int)(BlockDefine.Distance(ref roPosFrom, ref roPosTo) / fMinCheckDistance);
      // A move shorter than one step is accepted, since the destination already passed the check
      // above.
      if (toIndex <= 0)
      {
        return true;
      }
      int fromIndex = 0;
      // With bNotCheckFrom the stepped check starts at index 1 and skips the sample at the start
      // point itself.
      if (bNotCheckFrom)
      {
        fromIndex = 1;
      }
      if (CheckDiscreteLineMove(nSampleNpcType, roPosFrom.m_fX, roPosFrom.m_fY,
          fAirHeight, discreteSegmentDeltaX, discreteSegmentDeltaY, fromIndex, toIndex) == toIndex)
      {
        if (!HasBlock(nSampleNpcType, roPosTo.m_fX, roPosTo.m_fY, fAirHeight) ||
            !IsUnderGrounded(nSampleNpcType, roPosTo.m_fX, roPosTo.m_fY, fAirHeight))
        {
          return true;
        }
      }

      return false;
    }
    /// <summary>
    /// Always returns the start point and true; the angle and distances are ignored.
    /// </summary>
    public override bool GetCanStandPoint(CUnitBase pUnit, ref CFloatVector2 roPosFrom, float fAirHeight, out CFloatVector2 roPosTo, float fAngle, double dDistance, float fMinCheckDistance)
    {
      roPosTo = roPosFrom;
      return true;
    }
    /// <summary>
    /// Finds a nav path between the two points at nav height 0, dividing by 100 on the way in and
    /// multiplying by 100 on the way out. The min, max and adient distances and bOptimizerPath are
    /// not used.
    /// </summary>
    public override bool AdientNavigate(CUnitBase pUnit, ref CFloatVector2 oSrcPos, ref CFloatVector2 oDestPos, List<CFloatVector2> roVecResultPath, uint dwMinMoveDistance, uint dwMaxMoveDistance, uint dwAdientDistance, bool bOptimizerPath)
    {
      float dis = 0.0f;
      int pathCount = 0;
      _FindPath(oSrcPos.m_fX / 100.0f, 0, oSrcPos.m_fY / 100.0f, oDestPos.m_fX / 100.0f,
          0, oDestPos.m_fY / 100.0f,
          ref dis, true, m_path, ref pathCount);
      // The list is cleared before filling, so a search that yields no points leaves it empty.
      roVecResultPath.Clear();
      for (int i = 0; i < pathCount; ++i)
      {
        // Each point is three floats, and the first and third become game X and Y. For example,
        // (1.5, h, 2.0) becomes (150, 200).
        roVecResultPath.Add(new CFloatVector2(m_path[i * 3] * 100.0f, m_path[i * 3 + 2] * 100.0f));
      }
      // Reports success only for distinct endpoints and a path of at least two points; the list is
      // filled either way.
      return oSrcPos != oDestPos && pathCount >= 2;
    }
  }
}
