/*
 * The scene half of the example: a 16 m by 16 m map (wall.bmp, 32 by 32 cells of 50 cm, a wall
 * across x = 7.5..8.5 m from the bottom edge up to y = 10 m, and a closed room in the lower right),
 * one unit at (3, 5) sent with MoveController.MoveToDest to (12, 5) behind the wall. Each 50 ms
 * frame steps the game's clock, the scene and the dispatcher; it prints the unit's position every
 * half second and the StartMove and StopMove messages it receives.
 */
using System;

namespace OBBENOR.Example
{
    public static class SceneExample
    {
        public const ushort RECT_WIDTH = 50;    // centimetres per cell of the block map

        /// <summary>
        /// Sets up what the game hands a scene: a timer manager and the scene on the block map.
        /// </summary>
        public static ExampleScene NewScene(ExampleSceneCallBack oCallBack, string strBmp = "wall.bmp")
        {
            CTimerMgr oTimerMgr = new CTimerMgr();
            oTimerMgr.Init(oCallBack.m_dwNow);
            ExampleScene oScene = new ExampleScene();
            if (!oScene.Init(oTimerMgr, oCallBack.m_dwNow, false, false, 1, new ExampleFileReader(AppContext.BaseDirectory),
                oCallBack, 1, false, strBmp, RECT_WIDTH, 0f, 0f))
            {
                return null;
            }
            return oScene;
        }

        public static ExampleUnit AddUnit(ExampleScene oScene, ExampleSceneCallBack oCallBack, uint dwUnitID, float fX, float fY)
        {
            ExampleUnit oUnit = new ExampleUnit(dwUnitID, oScene);
            oCallBack.m_oMapUnit[dwUnitID] = oUnit;
            CFloatVector2 oPos = new CFloatVector2(fX, fY);
            oScene.AddUnit(dwUnitID, ref oPos, 0f, 0, false);
            return oUnit;
        }

        /// <summary>
        /// One frame of the game: the clock moves on, then the scene and the posted messages.
        /// </summary>
        public static void Frame(ExampleScene oScene, ExampleSceneCallBack oCallBack, uint dwFrameMs)
        {
            oCallBack.m_dwNow += dwFrameMs;
            oScene.Update(oCallBack.m_dwNow);
            oCallBack.MessageDispatcher().Update();
        }

        public static int Run()
        {
            ExampleSceneCallBack oCallBack = new ExampleSceneCallBack();
            ExampleScene oScene = NewScene(oCallBack);
            if (oScene == null)
            {
                Console.WriteLine("the block map did not load");
                return 1;
            }

            bool bStopped = false;
            oCallBack.MessageDispatcher().AddHandler(Message_StartMove.MessageType, oMsg =>
            {
                Message_StartMove oStart = (Message_StartMove)oMsg;
                Console.WriteLine("StartMove unit {0} at {1} ({2})", oStart.m_pUnitBase.UnitID, oStart.m_oCurPos, oStart.m_eMoveType);
            });
            oCallBack.MessageDispatcher().AddHandler(Message_StopMove.MessageType, oMsg =>
            {
                Message_StopMove oStop = (Message_StopMove)oMsg;
                Console.WriteLine("StopMove unit {0} at {1}", oStop.m_pUnitBase.UnitID, oStop.m_oCurPos);
                bStopped = true;
            });

            ExampleUnit oUnit = AddUnit(oScene, oCallBack, 1, 3f, 5f);
            CFloatVector2 oDest = new CFloatVector2(12f, 5f);
            Console.WriteLine("unit 1 at {0}, wall at x = 7.5..8.5 m up to y = 10 m, going to {1}", oUnit.MoveController.RealCurPos, oDest);
            if (!oUnit.MoveController.MoveToDest(oDest))
            {
                Console.WriteLine("MoveToDest refused");
                return 1;
            }

            for (int nFrame = 1; nFrame <= 400 && !bStopped; nFrame++)
            {
                Frame(oScene, oCallBack, 50);
                if (nFrame % 10 == 0)
                {
                    Console.WriteLine("{0,5} ms  {1}", nFrame * 50, oUnit.MoveController.RealCurPos);
                }
            }
            Console.WriteLine("unit 1 ends at {0}", oUnit.MoveController.RealCurPos);
            oScene.UnInit();
            return bStopped ? 0 : 1;
        }
    }
}
