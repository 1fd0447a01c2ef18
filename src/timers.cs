/*
 * Timer subclasses whose OnTimer forwards to the target unit's MoveController or to the scene,
 * with the target held in a public field.
 */
namespace OBBENOR
{
    public class CorrectPositionTimer : CTimer
    {
        public CUnitBase m_pUnitBase;

        public override void OnTimer()
        {
            // Only this timer checks for an unset unit before forwarding.
            if (null != m_pUnitBase)
            {
                m_pUnitBase.MoveController.OnCorrectPositionTimer();
            }
        }
    }

    public class CrossBlockNavigateTimer : CTimer
    {
        public CUnitBase m_pUnitBase;

        public CFloatVector2 m_oDestPos;

        public override void OnTimer()
        {
            m_pUnitBase.MoveController.OnCrossBlockNavigateTimer(m_oDestPos);
        }
    }

    public class TransferDoorTimer : CTimer
    {
        public CSceneBase m_pSceneBase;

        public override void OnTimer()
        {
            m_pSceneBase.OnTransferDoorTimer();
        }
    }
}
