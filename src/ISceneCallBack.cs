/*
 * Callbacks the scene and movement code uses to reach game logic. It reads timestamps, looks up
 * and creates units, and asks rule questions such as whether a move may be broken, the speed and
 * steer for a move type, and unit status checks. It also looks up state tracks and reports
 * movement events. The Sync methods hand local movement data on so it can be sent.
 */
using System.Collections.Generic;

namespace OBBENOR
{
	public interface ISceneCallBack
	{
		/// <summary>
		/// Two separate timestamps are kept, one for the server and one for the current local time,
		/// both as uint.
		/// </summary>
		uint GetCurServerTimeStamp();
		uint GetCurTimeStamp();

		/// <summary>
		/// Creates a player for the given account, with a flag saying whether it is the local
		/// account.
		/// </summary>
		CPlayerBase CreatePlayer(bool bIsSelfAccount, ulong qwAccountID);

		Dispatcher MessageDispatcher();

		void OnBeforeMove(CUnitBase pUnitBase, EMoveType eMoveType, uint dwMoveSubType);
		/// <summary>
		/// bNeedCheckColideRun defaults to true, so callers that leave it out pass true.
		/// </summary>
		bool CanBreakMove(CUnitBase pUnitBase, EMoveType eOldMoveType, uint dwOldMoveSubType, EMoveType eNewMoveType, uint dwNewMoveSubType, bool bNeedCheckColideRun = true);
		/// <summary>
		/// Takes the unit, the move type and subtype and an initial speed fV0 (0 when left out), and returns the
		/// speed to use.
		/// </summary>
		float GetSpeed(CUnitBase pUnitBase, EMoveType eMoveType, uint dwMoveSubType, float fV0 = 0f);
		float GetSteer(CUnitBase pUnitBase, EMoveType eMoveType, uint wMoveSubType);
		/// <summary>
		/// Results come back only through out parameters, so implementations must assign each one
		/// before returning.
		/// </summary>
		void GetBulletDest(CUnitBase pUnitBase, CUnitBase pTargetUnitBase, out CFloatVector2 oDest, out float fHeight);
		void GetBodyPartPos(CUnitBase pUnitBase, out CFloatVector2 oDest, out float fHeight, 
			out float fDirection, out float fPhi);
		/// <summary>
		/// Looks up a unit by its uint ID.
		/// </summary>
		CUnitBase GetUnit(uint dwUnitID);

		bool IsIgnoreUnitColide(CUnitBase pUnitBase, CUnitBase pColideUnitBase);

		bool IsStatusBreak(CUnitBase pUnitBase);

		uint GetDeadTrackStateID(CUnitBase pUnitBase);
		uint GetReviveTrackStateID(CUnitBase pUnitBase);
		uint GetRunEndTrackStateID(CUnitBase pUnitBase);
		uint GetStepRunTrackStateID(CUnitBase pUnitBase, float fControlRunDirection);

		CTrackInfo GetTrackInfo(string strTrack);
		/// <summary>
		/// oContactPoint is untyped, so implementations cast it to whatever type the caller passes.
		/// </summary>
		void OnStateTrack(CUnitBase pUnitBase, CUnitBase pCaster, uint dwStateTrackID, int nHitDir, object oContactPoint);
		void OnSkillDash(CUnitBase pUnitBase, uint dwDashTime, float fDirection, bool bSuperDash);
		bool PlayerDash(CUnitBase pUnitBase, float fDirection);
		void OnDashTryCastWaitSkill(CUnitBase pUnitBase);
		void OnFreeFall(CUnitBase pUnitBase, bool bGround, uint dwStiffTime);
		void OnDashFallEnd(CUnitBase pUnitBase);
		void OnAISteerEnd(CUnitBase pUnitBase);

		void OnBulletCrossingBlock(CUnitBase pUnitBase);

		/// <summary>
		/// Returns a bool along with 13 out values; C# requires every out value to be assigned on
		/// every path, even when the result is false.
		/// </summary>
		bool GetStateTrack(uint dwID, EMoveType eMoveType, bool bGrounded, CUnitBase pUnitBase,
			out uint dwRealID, out EMoveType eNewMoveType, out CTrackInfo oTrackInfo, out uint dwNextID, out float fHorizontalScale,
			out float fVerticalScale, out float fTimeScale, out float fDirection, out bool bGroundStop,
			out uint dwWallNextID, out uint dwDurativeFrames, out bool bColide, out uint dwCanBreakFrames);

		bool IsInFreeCharge(CUnitBase pUnitBase);

		/// <summary>
		/// Sync methods pass the unit plus the movement parameters of one move; they have no
		/// result, so nothing tells the caller whether the sync took place.
		/// </summary>
		void SyncMoveByDirectionToServer(CUnitBase pUnitBase, float fControlRunDirection, float fExpectRunDirection,
			uint dwDurationTime, EMoveType eMoveType, float fSpeedRate);

		void SyncVertexMoveToServer(CUnitBase pUnitBase, float fControlRunDirection, EMoveType eMoveType, float fSpeed,
			float fAcceleration);

		void SyncStateNextTrack(CUnitBase pUnitBase, float fControlRunDirection);

		void SyncDashTrackToServer(CUnitBase pUnitBase, float fDirection, string strTrack, bool bSuperDash);
		void SyncDashFallToServer(CUnitBase pUnitBase);
		void SyncAdaptBodyToServer(CUnitBase pUnitBase, uint dwStateTrackID, float fMoveDirection, float fFaceDirection);

		void SyncRunEndToServer(CUnitBase pUnitBase, uint dwStateTrackID, float fMoveDirection, float fFaceDirection);

		void SyncSmallJumpToServer(CUnitBase pUnitBase, CFloatVector2 oPosTo);
		void SyncColideRunToServer(CUnitBase pUnitBase, CFloatVector2 oPosTo, float fSpeed);

		void SyncFaceDirectionToServer(CUnitBase pUnitBase);

		void SyncSkillMoveToServer(CUnitBase pUnitBase, CFloatVector2 oPosTo, float fAirHeight,
		float fSpeed, uint dwDurationTime, bool bIsIgnoreUnitColide);

		/// <summary>
		/// Follow settings include minimum and maximum keep distances, a uint update interval and a
		/// short follow angle.
		/// </summary>
		void SyncNavigateMoveFollowUnit(CUnitBase pUnitBase, uint dwFollowUnitID, float fMinKeepDistance, float fMaxKeepDistance,
			uint dwUpdateDestIntervalTime, EMoveType eMoveType, uint dwMoveSubMode, short shFollowAngle);

		void SyncNavigateMoveToDest(CUnitBase pUnitBase, CFloatVector2 roDestPos, EMoveType eMoveType, uint dwMoveSubMode);

		void SyncMoveByPath(CUnitBase pUnitBase, List<CFloatVector2> oVecPath);

		void SyncStopMoveByDirection(CUnitBase pUnitBase);

		/// <summary>
		/// Status queries each take one unit and return a bool.
		/// </summary>
		bool IsCastingSkill(CUnitBase pUnitBase);
		bool IsSleep(CUnitBase pUnitBase);
		bool IsFreeze(CUnitBase pUnitBase);
		bool IsDead(CUnitBase pUnitBase);
		bool IsAfraid(CUnitBase pUnitBase);
		bool IsAccountControlUnit(CUnitBase pUnitBase);
		bool IsBodyPart(CUnitBase pUnitBase);
		bool CanTransferDoor(CUnitBase pUnitBase);

		/// <summary>
		/// roCurPos is passed by ref, so the implementation can change the caller's position value.
		/// </summary>
		void SyncRealyStopMove(CUnitBase pUnitBase, float fFaceDiection, ref CFloatVector2 roCurPos, float fAirHeight,
			uint dwStartServerTimeStamp, EBaseMoveMode eBaseMoveMode, EMoveType eMoveType);
		/// <summary>
		/// Takes the move-by-direction data as a single SMoveByDirectionData value.
		/// </summary>
		void SyncMoveByDirectionState(CUnitBase pUnitBase, SMoveByDirectionData oMoveByDirectionData);
	}
}
