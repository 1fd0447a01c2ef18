/*
 * Declares only field containers for movement. Each class holds the working values of one movement
 * mode, a time-dilation step, a smoothing curve or a pending stop, and none of them runs any
 * logic. Every constructor is empty, so each field starts at its type's default unless it has an
 * initializer. The only initializers create empty lists, a nested SNavigateMoveToDest, and zeros
 * that equal the default anyway. The structs near the end repeat most fields of the direction,
 * track, dest-speed, path and follow classes as value types, with uint IDs and a string in place
 * of object references. All fields are public and mutable, so any consistency between them is kept
 * by the code that reads and writes them.
 */
using System.Collections.Generic;
namespace OBBENOR
{
    /// <summary>
    /// Working fields of the direction-driven run mode, including an along-wall sub-state.
    /// SMoveByDirectionState carries most of them, but not m_fExpectRunDirection,
    /// m_bIsIgnoreUnitColide, m_bNeedSyncToServer, m_bFromServer or the two last-sync fields.
    /// </summary>
    public class SMoveByDirectionData
    {
        public float m_fControlRunDirection;
        public float m_fExpectRunDirection;
        public int m_nCurDirOffset;
        public bool m_bAlongWallFail;
        public float m_fLastAlongWallUpdateDistance;
        public float m_fAlongWallTotalDistance;
        public CFloatVector2 m_oAlongWallStartPos;
        public CFloatVector2 m_oAlongWallStopPos;
        public float m_fAlongWallSpeedXiShu;
        public uint m_dwStartAlongWallLocalTimeStamp;
        public uint m_dwLastSelectAlongWallDirLocalTimeStamp;
        public CFloatVector2 m_oControlRunStartPos;
        public uint m_dwControlRunStartLocalTimeStamp;
        public int m_nCurControlRunHasCheckBlockIndex;
        /// <summary>
        /// This is a double despite its f prefix, as are the two segment deltas below. The matching
        /// state fields use the m_d prefix.
        /// </summary>
        public double m_fLastControlRunUpdateDistance;
        public double m_fDiscreteSegmentDeltaX;
        public double m_fDiscreteSegmentDeltaY;
        public float m_fSpeedRate;
        public bool m_bIsIgnoreUnitColide;
        public bool m_bNeedSyncToServer;
        public uint m_dwDurationTime;
        public bool m_bFromServer;
        /// <summary>
        /// Together with m_fLastSyncControlRunDirection, this has no counterpart in
        /// SMoveByDirectionState, so copying values through that struct leaves both untouched.
        /// </summary>
        public uint m_dwLastSyncServerLocalTimerStamp;
        public float m_fLastSyncControlRunDirection;
        public SMoveByDirectionData()
        {
        }
    }
    /// <summary>
    /// Fields for vector movement. It has a single m_dwLastUpdateTime rather than a start
    /// timestamp, and none of the structs in this file mirrors it.
    /// </summary>
    public class SMoveByVectorData
    {
        public float m_fStopFaceDirection;
        public float m_fSpeed;
        public float m_fMoveDirection;
        public double m_fDiscreteSegmentDeltaX;
        public double m_fDiscreteSegmentDeltaY;
        /// <summary>
        /// The explicit 0U equals the uint default, so removing it changes nothing. The same holds
        /// for every "= 0U" initializer in this file.
        /// </summary>
        public uint m_dwStopLocalTimeStamp = 0U;
        public bool m_bIsIgnoreUnitColide;
        public bool m_bCheckBlock;
        public EMoveType m_eMoveType;
        public uint m_dwLastUpdateTime;
        public SMoveByVectorData()
        {
        }
    }
    /// <summary>
    /// Holds a final and last position plus a keep distance and start time. None of the structs in
    /// this file mirrors it.
    /// </summary>
    public class SAgentMoveData
    {
        public uint m_dwStartLocalTimeStamp;
        public CFloatVector2 m_oFinalPos;
        public CFloatVector2 m_oLastPos;
        public float m_fKeepDistance;
        public SAgentMoveData()
        {
        }
    }
    public class SMultiBaseMoveData
    {
        /// <summary>
        /// Created eagerly, so it is never null on a fresh instance and callers can add to it at
        /// once. m_dwBaseCount is a separate field, and nothing here keeps it equal to this list's
        /// Count.
        /// </summary>
        public List<CBaseMoveController> m_oBaseMoveControllers = new List<CBaseMoveController>();
        public uint m_dwStartLocalTimeStamp;
        public uint m_dwBaseCount;
        /// <summary>
        /// m_fBaseIndex and m_fNextIndex are floats while m_dwBaseCount is a uint, so using them as
        /// list positions needs a conversion by the reader.
        /// </summary>
        public float m_fBaseIndex;
        public float m_fNextIndex;
        public uint m_dwSwitchMiliSeconds;
        public bool m_bLoopUpdating;
        public SMultiBaseMoveData()
        {
        }
    }
    /// <summary>
    /// Holds numeric parameters only. Nothing in this file computes a fall from m_fInitSpeed and
    /// m_fGravity.
    /// </summary>
    public class SFreeFallData
    {
        public float m_fAirHeight;
        public uint m_dwStartLocalTimeStamp;
        public float m_fInitSpeed;
        public float m_fGravity;
        public uint m_dwStiffDuration;
        public uint m_dwStopLocalTimeStamp;
        public SFreeFallData()
        {
        }
    }
    /// <summary>
    /// Working data of the track mode. SMoveByTrackState mirrors it, except that the state has
    /// m_strTrackStr in place of m_oTrackRange and m_dwTargetUnitID in place of the m_pTargetUnit
    /// object.
    /// </summary>
    public class SMoveByTrackData
    {
        public CFloatVector2 m_oStartPos;
        public float m_fAirHeight;
        public float m_fMoveDirection;
        public float m_fFaceDirection;
        /// <summary>
        /// An object reference, unlike the uint m_dwTargetUnitID in the state struct. Nothing in
        /// this file converts between the two.
        /// </summary>
        public CUnitBase m_pTargetUnit;
        public float m_fCutScale;
        public TrackRange m_oTrackRange;
        public float m_fTimeScale;
        public float m_fHorizontalScale;
        public float m_fVerticalScale;
        public bool m_bCheckBlock;
        public bool m_bIsIgnoreUnitColide;
        public bool m_bAlongUnitMove;
        public uint m_dwStartLocalTimeStamp;
        public CFloatVector2 m_oStopPos;
        public bool m_bStoped;
        public uint m_dwNextStateTrackID;
        public bool m_bGroundStop;
        public uint m_dwWallNextID;
        public uint m_dwMoveTypeMaxTime;
        public uint m_dwMoveTypeCanBreakTime;
        public bool m_bAlongWall;
        public float m_fWallDirection;
        public bool m_bClock;
        public bool m_bFinalStoped;
        public bool m_bStepRun;
        public CFloatVector2 m_oStepRunDest;
        public SMoveByTrackData()
        {
        }
    }
    /// <summary>
    /// SMoveToDestSpeedState mirrors these fields, except the two double distances below.
    /// </summary>
    public class SMoveToDestSpeedData
    {
        public CFloatVector2 m_oStartPos;
        public CFloatVector2 m_oStopPos;
        /// <summary>
        /// m_fTotalDistance and m_fCurTotalDistance are doubles and exist only in this class, so
        /// that struct does not carry them.
        /// </summary>
        public double m_fTotalDistance;
        public double m_fCurTotalDistance;
        public float m_fStopFaceDirection;
        public float m_fSpeed;
        public float m_fMoveDirection;
        public uint m_dwStartLocalTimeStamp;
        public uint m_dwStopLocalTimeStamp;
        public uint m_dwDurationTimeStamp;
        public bool m_bIsIgnoreUnitColide;
        public bool m_bCheckBlock;
        public SMoveToDestSpeedData()
        {
        }
    }
    public class SMoveByPathData
    {
        /// <summary>
        /// Starts as an empty, non-null list. m_nCurPathIndex is a signed int here while the state
        /// struct uses uint m_dwCurPathIndex, so a negative value cannot pass through that struct
        /// unchanged.
        /// </summary>
        public List<CFloatVector2> m_oVecPath = new List<CFloatVector2>();
        public CFloatVector2 m_oDestPos;
        public int m_nCurPathIndex;
        public double m_fCurSegmentDistance;
        public double m_fLastSegmentUpdateDistance;
        public SMoveByPathData()
        {
        }
    }
    /// <summary>
    /// Destination navigation with its own path list, segment progress and server-sync fields. An
    /// instance of it is also embedded in SNavigateMoveFollowUnit.
    /// </summary>
    public class SNavigateMoveToDest
    {
        public List<CFloatVector2> m_oVecPath = new List<CFloatVector2>();
        public bool m_bLineMoveToDest;
        public float m_fWaitServerSpeedXiShu;
        public uint m_dwWaitServerEndTimeStamp;
        public CFloatVector2 m_oStartPos;
        public CFloatVector2 m_oDestPos;
        public double m_fLastUpdateDistance;
        public uint m_dwStartLocalTimeStamp = 0U;
        public int m_nCurHasCheckBlockIndex;
        public double m_fTotalDistance;
        public double m_fDiscreteSegmentDeltaX;
        public double m_fDiscreteSegmentDeltaY;
        public int m_nCurPathIndex;
        public double m_fCurSegmentDistance;
        public double m_fLastSegmentUpdateDistance;
        public uint m_dwLastNavigateFailLocalTimeStamp = 0U;
        public bool m_bNeedSyncToServer;
        public uint m_dwLastSyncToServerTime = 0U;
        public SNavigateMoveToDest()
        {
        }
    }
    /// <summary>
    /// Follow data that nests a complete SNavigateMoveToDest. Both levels have their own
    /// m_bNeedSyncToServer and m_dwLastSyncToServerTime, so the two can hold different values.
    /// </summary>
    public class SNavigateMoveFollowUnit
    {
        public CUnitBase m_pFollowUnitBase;
        public float m_fMinKeepDistance;
        public float m_fMinKeepDistance2;
        public float m_fMaxKeepDistance;
        public float m_fMaxKeepDistance2;
        public uint m_dwUpdateDestIntervalTime;
        public uint m_dwLastUpdateDestTime;
        public bool m_bAngleToFollowUnitValid;
        /// <summary>
        /// A short, paired with m_bAngleToFollowUnitValid, which starts false.
        /// </summary>
        public short m_nAngleToFollowUnit;
        /// <summary>
        /// Allocated with the owner, so it is never null on a new instance and its own m_oVecPath
        /// starts as a fresh empty list. Replacing this reference swaps the whole nested navigation
        /// state at once.
        /// </summary>
        public SNavigateMoveToDest m_oNavigateMoveToDest = new SNavigateMoveToDest();
        public CFloatVector2 m_oDestPos;
        public CFloatVector2 m_oFollowUnitPos;
        public float m_fSpeedXiShu;
        public bool m_bIsStartMoving;
        public bool m_bStartWaitStopForDistance;
        public uint m_dwStartWaitStopTimeStamp = 0U;
        public bool m_bNeedSyncToServer;
        public uint m_dwLastSyncToServerTime = 0U;
        public SNavigateMoveFollowUnit()
        {
        }
    }
    /// <summary>
    /// Five float parameters and nothing else. No code in this file combines them.
    /// </summary>
    public class SBodyPartPosData
    {
        public float m_fDistance;
        public float m_fYawAngle;
        public float m_fPitchAngle;
        public float m_fFaceOffset;
        public float m_fPhiOffset;
        public SBodyPartPosData()
        {
        }
    }
    /// <summary>
    /// SMoveFollowUnitState mirrors this class, with m_dwFollowUnitID instead of the
    /// m_pFollowUnitBase object and m_strTrackStr instead of m_oTrackRange.
    /// </summary>
    public class SMoveFollowUnitData
    {
        public CUnitBase m_pFollowUnitBase;
        public uint m_dwStartLocalTimeStamp = 0U;
        public uint m_dwStopLocalTimeStamp = 0U;
        public float m_fKeepDistance;
        public bool m_bConstSpeed;
        public float m_fSpeed;
        public float m_fSteer;
        public bool m_bIsIgnoreUnitColide;
        public float m_fTheta;
        public float m_fPhi;
        public bool m_bNofly;
        public float m_fOffsetAngle;
        /// <summary>
        /// The 0.0f initializer equals the float default.
        /// </summary>
        public float m_fStartAirHeight = 0.0f;
        public TrackRange m_oTrackRange;
        public float m_fTimeScale;
        public bool m_bArriveStop;
        public CFloatVector2 m_oLastTargetPos;
        public float m_fLastTargetHeight;
        public CFloatVector2 m_oLastOffsetPos;
        public SMoveFollowUnitData()
        {
        }
    }
    /// <summary>
    /// Spiral parameters stored as fields only. No code here derives a position from the center,
    /// radius and angle fields.
    /// </summary>
    public class SSpiralMoveData
    {
        public uint m_dwStartLocalTimeStamp;
        public uint m_dwStopLocalTimeStamp;
        public float m_fStartAngle;
        public float m_fStartRadius;
        public CFloatVector2 m_oCenterPos;
        public float m_fRadiusChange;
        public float m_fAngleChange;
        public float m_fVPhi;
        public bool m_bIsIgnoreUnitColide;
        public bool m_bCheckBlock;
        public SSpiralMoveData()
        {
        }
    }
    /// <summary>
    /// Start and stop timestamps plus a coefficient and a freeze flag. This file applies none of
    /// them.
    /// </summary>
    public class STimeDilatationData
    {
        public uint m_dwStartTimeStamp;
        public uint m_dwStopTimeStamp;
        public float m_fCoef;
        public bool m_bFreeze;
        public STimeDilatationData()
        {
        }
    }
    /// <summary>
    /// Pairs a float coefficient with an int m_nCoefZero. Nothing here ties the two values
    /// together.
    /// </summary>
    public class STimeDilatationFrame
    {
        public float m_fCoef;
        public int m_nCoefZero;
        public STimeDilatationFrame()
        {
        }
    }
    /// <summary>
    /// Combines direction, destination and follow-unit settings in one object, together with
    /// m_eBaseMoveMode and m_eMoveType. The code that reads it decides which fields apply.
    /// </summary>
    public class CDurativeMoveState
    {
        public EBaseMoveMode m_eBaseMoveMode;
        public EMoveType m_eMoveType;
        public uint m_dwMoveSubType;
        public float m_fControlRunDirection;
        public float m_fExpectRunDirection;
        public CFloatVector2 m_oDestPos;
        public CUnitBase m_pFollowUnitBase;
        public float m_fMinKeepDistance;
        public float m_fMaxKeepDistance;
        public uint m_dwUpdateDestIntervalTime;
        public bool m_bIsIgnoreUnitColide;
        public bool m_bNeedSyncToServer;
        public uint m_dwDurationTime;
        public bool m_bFromServer;
        public CDurativeMoveState()
        {
        }
    }
    // 以下为服务器同步来的移动状态, 由Sync*State按引用读入
    public struct SMoveByDirectionState
    {
        /// <summary>
        /// As a struct, assignment copies every field, so editing a copy leaves the source
        /// unchanged. Its double fields use the m_d prefix where SMoveByDirectionData uses m_f.
        /// </summary>
        public float m_fControlRunDirection;
        public int m_nCurDirOffset;
        public bool m_bAlongWallFail;
        public float m_fLastAlongWallUpdateDistance;
        public float m_fAlongWallTotalDistance;
        public CFloatVector2 m_oAlongWallStartPos;
        public CFloatVector2 m_oAlongWallStopPos;
        public float m_fAlongWallSpeedXiShu;
        public uint m_dwStartAlongWallLocalTimeStamp;
        public uint m_dwLastSelectAlongWallDirLocalTimeStamp;
        public CFloatVector2 m_oControlRunStartPos;
        public uint m_dwControlRunStartLocalTimeStamp;
        public int m_nCurControlRunHasCheckBlockIndex;
        public double m_dLastControlRunUpdateDistance;
        public double m_dDiscreteSegmentDeltaX;
        public double m_dDiscreteSegmentDeltaY;
        public uint m_dwDurationTime;
        public float m_fSpeedRate;
    }
    public struct SMoveByTrackState
    {
        /// <summary>
        /// Strings are immutable, so copies of this struct can share the value without affecting
        /// each other.
        /// </summary>
        public string m_strTrackStr;
        public uint m_dwStartLocalTimeStamp;
        public CFloatVector2 m_oStartPos;
        public float m_fAirHeight;
        public float m_fMoveDirection;
        public float m_fFaceDirection;
        public uint m_dwTargetUnitID;
        public float m_fCutScale;
        public float m_fTimeScale;
        public float m_fHorizontalScale;
        public float m_fVerticalScale;
        public bool m_bCheckBlock;
        public bool m_bIsIgnoreUnitColide;
        public bool m_bAlongUnitMove;
        public CFloatVector2 m_oStopPos;
        public bool m_bStoped;
        public uint m_dwNextStateTrackID;
        public bool m_bGroundStop;
        public uint m_dwWallNextID;
        public uint m_dwMoveTypeMaxTime;
        public uint m_dwMoveTypeCanBreakTime;
        public bool m_bAlongWall;
        public float m_fWallDirection;
        public bool m_bClock;
        public bool m_bFinalStoped;
        public bool m_bStepRun;
        public CFloatVector2 m_oStepRunDest;
    }
    public struct SMoveToDestSpeedState
    {
        public CFloatVector2 m_oStartPos;
        public CFloatVector2 m_oStopPos;
        public float m_fStopFaceDirection;
        public float m_fSpeed;
        public float m_fMoveDirection;
        public uint m_dwStartLocalTimeStamp;
        public uint m_dwStopLocalTimeStamp;
        public uint m_dwDurationTimeStamp;
        public bool m_bIsIgnoreUnitColide;
        public bool m_bCheckBlock;
    }
    /// <summary>
    /// Copying this struct copies only the list reference, so both copies see the same list. A
    /// default instance has m_oVecPath null, because this struct gives the field no initializer.
    /// </summary>
    public struct SMoveByPathState
    {
        public List<CFloatVector2> m_oVecPath;
        public CFloatVector2 m_oDestPos;
        /// <summary>
        /// Unsigned, whereas SMoveByPathData.m_nCurPathIndex is an int.
        /// </summary>
        public uint m_dwCurPathIndex;
        public double m_dCurSegmentDistance;
        public double m_dLastSegmentUpdateDistance;
    }
    public struct SMoveFollowUnitState
    {
        /// <summary>
        /// An ID where SMoveFollowUnitData holds the unit object. m_strTrackStr below likewise
        /// takes the place of TrackRange.
        /// </summary>
        public uint m_dwFollowUnitID;
        public uint m_dwStartLocalTimeStamp;
        public uint m_dwStopLocalTimeStamp;
        public float m_fKeepDistance;
        public bool m_bConstSpeed;
        public float m_fSpeed;
        public float m_fSteer;
        public bool m_bIsIgnoreUnitColide;
        public float m_fTheta;
        public float m_fPhi;
        public bool m_bNofly;
        public float m_fOffsetAngle;
        public float m_fStartAirHeight;
        public string m_strTrackStr;
        public float m_fTimeScale;
        public bool m_bArriveStop;
        public CFloatVector2 m_oLastTargetPos;
        public float m_fLastTargetHeight;
        public CFloatVector2 m_oLastOffsetPos;
    }
    // 坐标平滑: 三次贝塞尔曲线 x = At^3 + Bt^2 + Ct + D, y = Et^3 + Ft^2 + Gt + H
    public class SSmoothProcessData
    {
        /// <summary>
        /// Both flags start false, so a new instance reports no smoothing in progress and no face
        /// sync.
        /// </summary>
        public bool m_bSmoothProcessing;
        public bool m_bSyncFaceDirection;
        /// <summary>
        /// Declared uint despite its n prefix.
        /// </summary>
        public uint m_nStartSmoothLocalTimeStamp;
        public uint m_dwSmoothProcessTime;
        public float m_fEndFaceDirection;
        public CFloatVector2 m_oEndPos;
        /// <summary>
        /// All eight coefficients start at 0, so the curve evaluates to (0, 0) at every t until
        /// they are set.
        /// </summary>
        public float A, B, C, D, E, F, G, H;
        public SSmoothProcessData()
        {
        }
    }
    // 等待服务器的停止移动
    public class SWaitStopMoveByServer
    {
        /// <summary>
        /// The flags start false and the coordinates, face and time start at zero, so a fresh
        /// instance holds no pending stop.
        /// </summary>
        public bool m_bHasWaitStopMove;
        public bool m_bHasSyncFace;
        public float m_fX;
        public float m_fY;
        public float m_fFace;
        public uint m_dwStartTime;
        public SWaitStopMoveByServer()
        {
        }
    }
}
