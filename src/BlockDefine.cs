/*
 * Builds lookup tables once and uses them for angle math, distances, a grid path estimate, an
 * ellipse overlap test and sortable navigation nodes. The static constructor calls Init, which
 * fills sine/cosine tables in 0.1° steps, a squared-sine-to-angle table and polygon coefficients
 * for arc refinement. Sin, Cos, GetAngle and the helpers built on them read those tables, so their
 * angles are truncated to tenths of a degree. Angles here use an "Euler" convention, where 0
 * points along +y and 90 along +x; EulerToPolarAngle and PolarAngleToEuler convert to the
 * counter-clockwise-from-+x polar form the tables use. CheckEllipseCollide reduces two ellipses to
 * a circle against an ellipse, settles the simple cases directly and hands an arc to _iterate,
 * which reads the coefficient tables sized by sm_dwMaxIterations.
 */
using System;
using System.Collections.Generic;
using LevelEditor;

namespace OBBENOR
{
    /// <summary>
    /// Holds only static state. Every table is filled by the static constructor before any member
    /// runs.
    /// </summary>
    public class BlockDefine
    {

        // 三角函数缓冲
        private static double[] sm_aSin;
        private static double[] sm_aCos;

        // 优化反正弦，开平方运算
        private static ushort[] sm_aArcSin2;
        /// <summary>
        /// sin²·16000 for 0.0°–0.9°, where index k is k/10 degrees. The Max table holds the same
        /// for 90° − k/10 degrees, so values fall as k grows.
        /// </summary>
        private static double[] sm_aArcMin10Sin2;
        private static double[] sm_aArcMax10Sin2;

        // 圆形区域查找优化
        private static double[] sm_aInnerPolygonCoef;
        private static double[] sm_aOuterPolygonCoef;

        public static uint sm_dwTransferDoorIntervalTime = 1000; // 传送门多久后才能传送(ms)

        public static uint sm_dwBigRectCount = 10;

        public const float G_POPO_PER_M = 100f; // 每米的popo(厘米)数

        /// <summary>
        /// Static field initializers, including sm_dwMaxIterations declared further down, run
        /// before this body, so Init sizes the polygon arrays with the value 10.
        /// </summary>
        static BlockDefine()
        {
            Init();
        }

        public static void Init()
        {
            // 分配数组
            sm_aSin = new double[3601];
            sm_aCos = new double[3601];

            // 初始化正弦余弦函数
            for (int i = 0; i < 3601; ++i)
            {
                // i counts tenths of a degree; for example i = 900 gives π/2 radians.
                double fAngle = i * System.Math.PI / 1800;

                sm_aSin[i] = System.Math.Sin(fAngle);
                // Snaps residues such as cos(90°) ≈ 6e-17 to exactly 0, so axis directions give
                // exact zero components.
                if (BlockDefine.zero_eps(sm_aSin[i], 0.00000001))
                {
                    sm_aSin[i] = 0.0;
                }

                sm_aCos[i] = System.Math.Cos(fAngle);
                if (BlockDefine.zero_eps(sm_aCos[i], 0.00000001))
                {
                    sm_aCos[i] = 0.0;
                }
            }

            // Init arcsin
            sm_aArcMin10Sin2 = new double[10];
            sm_aArcMax10Sin2 = new double[10];

            sm_aArcMin10Sin2[0] = 0.0f;
            // Index 0 of the Max table is overwritten in the loop below at i = 900 with
            // sin²(90°)·16000 = 16000.
            sm_aArcMax10Sin2[0] = 1.0f;
            sm_aArcSin2 = new System.UInt16[16001];

            UInt32 dwCircularType = 0;
            sm_aArcSin2[0] = 0;
            // The first and last ten angles go into the Min/Max tables. The angles from 1.0° to
            // 89.0° fill sm_aArcSin2 so that each integer key maps to the smallest tenth-degree
            // angle whose scaled sin² reaches it.
            for (int i = 1; i <= 900; i++)
            {
                double a = System.Math.Sin(i * System.Math.PI / 1800);
                a *= a;

                if (i < 10)
                {
                    sm_aArcMin10Sin2[i] = a * 16000;
                    continue;
                }
                else if (900 - i < 10)
                {
                    sm_aArcMax10Sin2[900 - i] = a * 16000;
                    continue;
                }

                // For example, i = 10 gives sin²(1°)·16000 ≈ 4.87, which becomes 4, so keys 1..4
                // receive 10 (1.0°).
                UInt32 dwMaxCirCularType = (UInt32)(a * 16000);
                if (dwMaxCirCularType > 16000)
                {
                    dwMaxCirCularType = 16000;
                }

                // The fill runs from the previous upper key, so keys are set once, in ascending
                // order. Keys 3 to 15995 are all filled, which covers every key the middle branch
                // of GetAngle can read.
                for (UInt32 j = dwCircularType + 1; j <= dwMaxCirCularType; j++)
                {
                    sm_aArcSin2[j] = (UInt16)i;
                }
                dwCircularType = dwMaxCirCularType;
            }


            // Init圆形区域查找
            sm_aInnerPolygonCoef = new double[sm_dwMaxIterations + 1];
            sm_aOuterPolygonCoef = new double[sm_dwMaxIterations + 1];
            for (uint n = 0; n <= sm_dwMaxIterations; n++)
            {
                // 4·Acos(0) is 2π, so 2π/m is the angle step of a regular m-gon. For n = 1, m = 8.
                uint m = 4u << (int)n;
                // Scaling the sum of two points by 0.5/cos(half their angular gap) moves their
                // midpoint out onto the circle. For n = 1 the factor is 0.5/cos(45°) ≈ 0.7071, and
                // (1,0)+(0,1) gives (0.7071, 0.7071). Index 0 divides by cos(90°) ≈ 0 and is never
                // read.
                sm_aInnerPolygonCoef[n] = .5 / System.Math.Cos(4 * System.Math.Acos(0) / m);
                // 0.5/cos²(half gap) places the point where the tangents at the two ends meet. For
                // n = 1 the factor is ≈ 0.5858, so (1,0)+(0.7071,0.7071) gives (1, 0.4142), which
                // lies on the tangent x = 1.
                sm_aOuterPolygonCoef[n] = .5 / (System.Math.Cos(2 * System.Math.Acos(0) / m) * System.Math.Cos(2 * System.Math.Acos(0) / m));
            }
        }





        /// <summary>
        /// 重载
        /// </summary>
        /// <param name="x"></param>
        /// <param name="eps1"></param>
        /// <returns></returns>
        public static bool zero_eps(double x, double eps1)
        {
            // The test is strict, so x equal to eps1 is not zero.
            return (((x) > 0 ? (x) : -(x)) < eps1);
        }

        /// <summary>
        /// </summary>
        /// <param name="x">浮点数</param>
        /// <returns></returns>
        public static bool zero(double x)
        {
            // Uses the fixed tolerance 0.01 that _sign also uses.
            return (((x) > 0 ? (x) : -(x)) < 0.01);
        }

        /// <summary>
        /// （x）的符号
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static int _sign(double x)
        {
            // Returns 1 for values above 0.01, 2 for values below −0.01 and 0 for values in
            // between.
            return ((x > 0.01) ? 1 : ((x < -0.01) ? 2 : 0));
        }

        /// <summary>
        /// 获取Rect路径估计距离
        /// </summary>
        /// <param name="roSrcRectIndex"></param>
        /// <param name="roDestRectIndex"></param>
        /// <returns></returns>
        public static uint GetEstimateDistance(URectIndex roSrcRectIndex, URectIndex roDestRectIndex)
        {
            // 对角线法
            uint dwDeltaX = (uint)System.Math.Abs(roSrcRectIndex.m_dwX - roDestRectIndex.m_dwX);
            uint dwDeltaY = (uint)System.Math.Abs(roSrcRectIndex.m_dwY - roDestRectIndex.m_dwY);
            if (dwDeltaX > dwDeltaY)
                return dwDeltaY * 7u + (dwDeltaX - dwDeltaY) * 5u;
            else
                return dwDeltaX * 7u + (dwDeltaY - dwDeltaX) * 5u;
        }

        /// <summary>
        /// 公共，计算点与点之间的平方距
        /// </summary>
        /// <returns></returns>
        public static double Distance2(CFloatVector2 p1, CFloatVector2 p2)
        {
            // The sum is cast to float before it is returned as double, so the result carries only
            // float precision. The ref overload computes the same value.
            return ((float)((p1.m_fX - p2.m_fX) * (p1.m_fX - p2.m_fX)
                                        + (p1.m_fY - p2.m_fY) * (p1.m_fY - p2.m_fY)));
        }

        /// <summary>
        /// 公共，计算点与点之间的平方距
        /// </summary>
        /// <returns></returns>
        public static double Distance2(ref CFloatVector2 p1, ref CFloatVector2 p2)
        {
            return ((float)((p1.m_fX - p2.m_fX) * (p1.m_fX - p2.m_fX)
                                        + (p1.m_fY - p2.m_fY) * (p1.m_fY - p2.m_fY)));
        }

        /// <summary>
        /// 公共，计算点与点之间的距离
        /// </summary>
        /// <param name="p1">点1</param>
        /// <param name="p2">点2</param>
        /// <returns></returns>
        public static double Distance(CFloatVector2 p1, CFloatVector2 p2)
        {
            // Rounded to float like Distance2. The ref overload below is identical.
            return ((float)System.Math.Sqrt((double)((p1.m_fX - p2.m_fX) * (p1.m_fX - p2.m_fX)
                                        + (p1.m_fY - p2.m_fY) * (p1.m_fY - p2.m_fY))));
        }

        /// <summary>
        /// 公共，计算点与点之间的距离
        /// </summary>
        /// <param name="p1">点1</param>
        /// <param name="p2">点2</param>
        /// <returns></returns>
        public static double Distance(ref CFloatVector2 p1, ref CFloatVector2 p2)
        {
            return ((float)System.Math.Sqrt((double)((p1.m_fX - p2.m_fX) * (p1.m_fX - p2.m_fX)
                                        + (p1.m_fY - p2.m_fY) * (p1.m_fY - p2.m_fY))));
        }

        /// <summary>
        ///  三维的距离
        /// </summary>
        public static double Distance(CFloatVector3 p1, CFloatVector3 p2)
        {
            // Same float rounding, with the z term added.
            return ((float)System.Math.Sqrt((double)((p1.m_fX - p2.m_fX) * (p1.m_fX - p2.m_fX)
                                        + (p1.m_fY - p2.m_fY) * (p1.m_fY - p2.m_fY) + (p1.m_fZ - p2.m_fZ) * (p1.m_fZ - p2.m_fZ))));
        }


        /********************************************************************/
        /* 以下部分是角度计算，都是用正圆度标记角度                          */
        /********************************************************************/

        /// <summary>
        /// 求正弦
        /// </summary>
        public static double Sin(double fAngle)
        {
            // The Euler angle becomes polar and is truncated to tenths. For example, Sin(0) reads
            // polar 90° (index 900) and returns 1, so in Euler terms Sin yields the y component of
            // a direction.
            fAngle = EulerToPolarAngle((float)fAngle);
            return sm_aSin[(int)(fAngle * 10)];
        }

        /// <summary>
        /// 求余弦
        /// </summary>
        public static double Cos(double fAngle)
        {
            // Cos(90) reads polar 0° (index 0) and returns 1, so Cos yields the x component of an
            // Euler direction.
            fAngle = EulerToPolarAngle((float)fAngle);
            return sm_aCos[(int)(fAngle * 10)];
        }

        /// <summary>
        /// 求正弦
        /// </summary>
        public static double PolarSin(double fAngle)
        {
            // Indexes the table directly with a polar angle wrapped into [0,360).
            fAngle = BlockDefine.To360Angle(fAngle);
            return sm_aSin[(int)(fAngle * 10)];
        }

        /// <summary>
        /// 求余弦
        /// </summary>
        public static double PolarCos(double fAngle)
        {
            fAngle = BlockDefine.To360Angle(fAngle);
            return sm_aCos[(int)(fAngle * 10)];
        }

        /// <summary>
        /// 插值两个角度
        /// </summary>
        public static double InterpolateAngle(double theta1, double theta2, double Bili)
        {
            //要选择正确的转动方向
            return BlockDefine.To360Angle(theta1 + (
                ((theta2 - theta1 + ((theta2 > theta1 + 180.0) ? -360.0 : ((theta2 < theta1 - 180.0) ? 360.0 : 0.0))) * Bili
                )));
        }

        /// <summary>
        /// 转到0～360补偿
        /// </summary>
        /// <param name="fAngle"></param>
        /// <returns></returns>
        public static double To360Angle(double fAngle)
        {
            // Uses decimal so the remainder is exact. For example, −30 becomes 330 and 720.5
            // becomes 0.5. NaN, infinities and magnitudes beyond decimal range throw
            // OverflowException on the cast.
            decimal value = (decimal)fAngle;

            value %= 3600.0m / 10.0m;

            // The C# remainder keeps the dividend's sign, so negative input needs one extra 360.
            if (value < 0)
            {
                value += 3600.0m / 10.0m;
            }

            return (double)value;
        }



        /// <summary>
        /// 转到-90--90补偿
        /// </summary>
        /// <param name="fAngle"></param>
        /// <returns></returns>
        public static double ToPitchAngle(double fAngle)
        {
            // Clamps to [−90, 90] instead of wrapping.
            if (fAngle > 90)
            {
                fAngle = 90;
            }
            else if (fAngle < -90)
            {
                fAngle = -90;
            }

            return fAngle;
        }

        /// <summary>
        /// 从点1 指向 点2的角度
        /// </summary>
        public static float GetAngle(CFloatVector2 roFrom, CFloatVector2 roTo)
        {
            return GetAngle(ref roFrom, ref roTo);
        }

        /// <summary>
        /// 从点1 指向 点2的角度
        /// </summary>
        public static float GetAngle(ref CFloatVector2 roFrom, ref CFloatVector2 roTo)
        {
            // Coincident points return 0, the Euler direction of +y.
            if (roFrom == roTo)
            {
                return 0;
            }

            //判断x轴方向
            double dx = roTo.m_fX - roFrom.m_fX;
            double dy = roTo.m_fY - roFrom.m_fY;
            double tx = dx;
            double ty = dy;

            //符号设为正
            if (tx < 0.0f) tx = -tx;
            if (ty < 0.0f) ty = -ty;

            // Scaled sin² of the angle between the vector and the x axis, using absolute
            // components. For example, dx = 100 and dy = 1 gives 16000/10001 ≈ 1.6, and dx = 0
            // gives 16000.
            double fSin2 = (ty * ty * 16000) / (tx * tx + ty * ty);
            if (fSin2 > 16000)
            {
                fSin2 = 16000;
            }
            else if (fSin2 < 0)
            {
                fSin2 = 0;
            }

            float fAngle = 0.0f;

            // Below 1° the Min table is scanned for the first entry above fSin2. With 1.6, entry 5
            // ≈ 1.22 and entry 6 ≈ 1.75 give 0.5°, while the true angle is ≈ 0.57°. For fSin2 = 0,
            // i = 1 matches and gives 0°.
            if (fSin2 <= sm_aArcMin10Sin2[9])
            {
                int i = 0;
                for (; i < 10; i++)
                {
                    if (fSin2 < sm_aArcMin10Sin2[i])
                    {
                        fAngle = (float)((i - 1) * 0.1);
                        break;
                    }
                }

                // No match only happens when fSin2 equals the last Min entry. The clamp to 0
                // covers i = 0, which cannot match because fSin2 is never negative.
                if (i >= 10)
                {
                    fAngle = (float)(9 * 0.1);
                }
                if (fAngle < 0)
                {
                    fAngle = 0.0f;
                }
            }
            else if (fSin2 >= (uint)sm_aArcMax10Sin2[9])
            {
                // Above 89° the first Max entry at or below fSin2 decides. fSin2 = 16000 matches
                // index 0 and gives 90°, and no match gives 89.1°.
                int i = 0;
                for (; i < 10; i++)
                {
                    if (fSin2 >= sm_aArcMax10Sin2[i])
                    {
                        fAngle = (float)((900 - i) * 0.1);
                        break;
                    }
                }

                if (i >= 10)
                {
                    fAngle = (float)((900 - 9) * 0.1);
                }
            }
            else
            {
                uint wSin2 = (uint)fSin2;
                // Stored values are tenths, so 457 becomes 45 + 0.7 = 45.7°.
                fAngle = (float)(sm_aArcSin2[wSin2] / 10 + (sm_aArcSin2[wSin2] % 10) * 0.1);
            }

            float fTheta;

            // The quadrant of (dx, dy) turns the first-quadrant angle into a full polar angle,
            // which is then made Euler. For example, (1,0) gives polar 0° and Euler 90; (0,1)
            // gives polar 90° and Euler 0.
            if (dx >= 0.0f && dy >= 0.0f)
            {
                fTheta = BlockDefine.PolarAngleToEuler(fAngle);
            }
            else if (dy >= 0.0f && dx <= 0.0f)
            {
                fTheta = BlockDefine.PolarAngleToEuler(180.0f - fAngle);
            }
            else if (dx <= 0.0f && dy <= 0.0f)
            {
                fTheta = BlockDefine.PolarAngleToEuler(180.0f + fAngle);
            }
            else
            {
                fTheta = BlockDefine.PolarAngleToEuler(360.0f - fAngle);
            }

            return fTheta;
        }
        /// <summary>
        /// 欧拉角用的是度标记角度从x轴反向０到360度排列(用来表示3DS中位置)
        /// 欧拉角转换为极座标(类极座标)
        /// </summary>
        /// <param name="fFaceTo"></param>
        /// <returns></returns>
        public static float EulerToPolarAngle(float fFaceTo)
        {
            // Euler 30 becomes polar 60, and Euler 0 becomes polar 90.
            return ((float)(BlockDefine.To360Angle(90 - fFaceTo)));
        }


        /// <summary>
        /// 极座标(类极座标)转换为欧拉角
        /// </summary>
        /// <param name="fFaceTo"></param>
        /// <returns></returns>
        public static float PolarAngleToEuler(float fFaceTo)
        {
            // The same formula as EulerToPolarAngle, since the mapping 90 − a is its own inverse.
            return ((float)(BlockDefine.To360Angle(-fFaceTo + 90)));
        }


        ///假设A、B已经很近了，根据A和B的夹角AB来同S点的位置关系
        public static float GetAngleDistance(ref CFloatVector2 roLineA, ref CFloatVector2 roLineB, ref CFloatVector2 roPointV)
        {
            //计算A和S的夹角
            float fAngleAB = BlockDefine.GetAngle(ref roLineA, ref roLineB);
            // Unsigned angle between the directions A→B and A→V, folded into [0,180]. For example,
            // AB = 350 and AV = 10 gives To360(−340) = 20.
            double fAngle = BlockDefine.To360Angle(BlockDefine.GetAngle(ref roLineA, ref roPointV) - fAngleAB);

            if (fAngle > 180.0f)
            {
                fAngle = 360.0f - fAngle;
            }

            return (float)fAngle;
        }

        /// <summary>
        /// 极座标的角度差，大于0表示angle2相对angle1逆时针
        /// </summary>
        /// <param name="fAngle1"></param>
        /// <param name="fAngle2"></param>
        /// <returns></returns>
        public static float GetAngleDistance(float fAngle1, float fAngle2)
        {
            // Folded into [0,180], so the result is never negative. For example, (10, 350) gives
            // To360(−340) = 20.
            double fAngle = BlockDefine.To360Angle(fAngle1 - fAngle2);

            if (fAngle > 180.0f)
            {
                fAngle = 360.0f - fAngle;
            }

            return (float)fAngle;
        }

        /// <summary>
        /// 获取二维中的Ｙ轴小于０时的向量角度，这是3dsMax中的向量角度
        /// </summary>
        /// <param name="fHeight"></param>
        /// <param name="fDistance"></param>
        /// <returns>返回的角度是0--270表示的，而270－360用来表示三维向量的</returns>
        public static float GetPitchAngle(float fHeight, float fDistance)
        {
            // The height is the x component and the distance the y component. A zero height
            // returns 0 directly, without calling GetAngle.
            CFloatVector2 oFrom = new CFloatVector2(0.0f, 0.0f);
            CFloatVector2 oTo = new CFloatVector2(fHeight, fDistance);
            double fAngle = (fHeight == 0.0f) ? 0.0f : BlockDefine.GetAngle(oFrom, oTo);

            // Moves [270,360) down to [−90,0). For example, height −1 and distance 1 gives polar
            // 135, which is Euler 315 and becomes −45.
            while (fAngle >= 270.0f)
            {
                fAngle = fAngle - 360.0f;
            }

            return (((float)fAngle));
        }

        /// <summary>
        /// 旋转点
        /// </summary>
        /// <param name="roCenterPoint"></param>
        /// <param name="roRotatePoint"></param>
        /// <param name="angle"></param>
        /// <returns>返回</returns>
        public static CFloatVector2 JiJiaoRotateByPoint(CFloatVector2 roCenterPoint,
            CFloatVector2 roRotatePoint, float angle)
        {
            CFloatVector2 oVector;
            oVector.m_fX = 0.0f;
            oVector.m_fY = 0.0f;

            // A point on the centre is returned unchanged without a table lookup.
            if (roCenterPoint == roRotatePoint)
            {
                return roCenterPoint;
            }

            CFloatVector2 delTolV2 = roRotatePoint - roCenterPoint;
            // Cos(90 − angle) reads polar index angle, so cosV = cos(angle) and sinV = sin(angle).
            // The matrix therefore turns counter-clockwise by angle degrees, truncated to 0.1°.
            // For example, (1,0) turned 90 about (0,0) gives (0,1).
            double cosV = BlockDefine.Cos(90.0f - angle);
            double sinV = BlockDefine.Sin(90.0f - angle);
            oVector = roCenterPoint + new CFloatVector2((float)(delTolV2.m_fX * cosV - delTolV2.m_fY * sinV),
                                                          (float)(delTolV2.m_fX * sinV + delTolV2.m_fY * cosV));

            return oVector;
        }

        /// <summary>
        /// 根据起点，方向，及距离获取线性插值后点的位置,以极座标为基础
        /// </summary>
        /// <param name="oFromPos"></param>
        /// <param name="fDirection"></param>
        /// <param name="fDisantace"></param>
        /// <returns></returns>
        public static CFloatVector2 GetLinePos(CFloatVector2 oFromPos, float fDirection, float fDisantace)
        {
            CFloatVector2 oToPos;
            // Cos and Sin take Euler directions, so 0 moves along +y and 90 along +x. For example,
            // from (0,0) with direction 90 and distance 5 the result is (5,0).
            oToPos.m_fX = (float)(oFromPos.m_fX + Cos(fDirection) * fDisantace);
            oToPos.m_fY = (float)(oFromPos.m_fY + Sin(fDirection) * fDisantace);
            return oToPos;
        }

        /// <summary>
        /// 计算指定转向速度下, 一段时间内可以转过的角度
        /// </summary>
        /// <param name="fCurDirection">当前朝向</param>
        /// <param name="fExpectDirection">期望转到的方向</param>
        /// <param name="fSteer">转向速度——每秒转动的度数</param>
        /// <param name="dwTimeMs">经历的时间</param>
        /// <returns>可以转动的角度（或负角度，取决于fExpectDirection在fCurDirection的左右方向）</returns>
        public static float GetSteerDiffAngle(float fCurDirection, float fExpectDirection, float fSteer, uint dwTimeMs)
        {
            float fTotalSteer;
            // Counter-clockwise gap from current to expected, in (0,360] when both inputs are in
            // [0,360). Equal inputs give 360.
            if (fExpectDirection > fCurDirection)
            {
                fTotalSteer = fExpectDirection - fCurDirection;
            }
            else
            {
                fTotalSteer = fExpectDirection + 360.0f - fCurDirection;
            }

            float fReturn;
            // For example, current 350 and expected 10 gives a gap of 20; at 90°/s over 100 ms the
            // return is 9. Current 10 and expected 350 gives 340, so the else branch returns −9.
            if (fTotalSteer < 180.0f)
            {
                fReturn = fSteer * (float)dwTimeMs / 1000.0f;
                if (fReturn > fTotalSteer)
                {
                    fReturn = fTotalSteer;
                }
            }
            else
            {
                // Turning clockwise instead. The limit −(360 − gap) stops the turn at the target,
                // and a gap of 360 gives 0.
                fTotalSteer = -(360.0f - fTotalSteer);
                fReturn = -(fSteer * (float)dwTimeMs / 1000.0f);
                if (fReturn < fTotalSteer)
                {
                    fReturn = fTotalSteer;
                }
            }

            return fReturn;
        }

        #region 椭圆几何检查碰撞
        public static float sm_fMinCheckDistance = 8.0f;
        /// <summary>
        /// 最大检查次数
        /// </summary>
        public static uint sm_dwMaxIterations = 10;

        /// <summary>
        /// 椭圆的碰撞检查
        /// </summary>
        /// <param name="两椭圆的中心点"></param>
        /// <param name="两椭圆的旋转方向"></param>
        /// <param name="两椭圆的长轴"></param>
        /// <param name="两椭圆的扁平率"></param>
        public static bool CheckEllipseCollide(
            double x0, double y0, double wx0, double wy0, double hw0,
            double x1, double y1, double wx1, double wy1, double hw1)

        {
            // Defines a transform T from the second ellipse's axis (wx1, wy1) and ratio hw1. T
            // maps that ellipse, whose half axes are w1 and hw1·perp(w1), to a circle whose
            // squared radius is xr = hw1²·|w1|⁶. s0 is T of the offset between the centres, so the
            // circle is centred at s0 and the first ellipse at the origin.
            double xr = hw1 * hw1 * (wx1 * wx1 + wy1 * wy1) * (wx1 * wx1 + wy1 * wy1) * (wx1 * wx1 + wy1 * wy1);
            double s0x = hw1 * wx1 * (wy1 * (y1 - y0) + wx1 * (x1 - x0)) - wy1 * (wx1 * (y1 - y0) - wy1 * (x1 - x0));
            double s0y = hw1 * wy1 * (wy1 * (y1 - y0) + wx1 * (x1 - x0)) + wx1 * (wx1 * (y1 - y0) - wy1 * (x1 - x0));
            double s2x, s2y;
            double tx = wx0;
            double ty = wy0;
            // W = T(w0) and S2 = T(hw0·(−wy0, wx0)) are conjugate half axes of the first ellipse
            // after the transform. tx and ty keep the original w0 because wx0 is reassigned first.
            wx0 = hw1 * wx1 * (wy1 * ty + wx1 * wx0) - wy1 * (wx1 * ty - wy1 * wx0);
            wy0 = hw1 * wy1 * (wy1 * ty + wx1 * tx) + wx1 * (wx1 * ty - wy1 * tx);
            s2x = hw1 * wx1 * (wy1 * (tx * hw0) - wx1 * ty * hw0) - wy1 * (wx1 * (tx * hw0) + wy1 * ty * hw0);
            s2y = hw1 * wy1 * (wy1 * (tx * hw0) - wx1 * ty * hw0) + wx1 * (wx1 * (tx * hw0) + wy1 * ty * hw0);

            // The ellipse is symmetric about the origin, so mirroring s0 keeps the answer. The
            // mirror puts s0 on the S2 side of W, that is b ≥ 0 when s0 = a·W + b·S2.
            if (wx0 * s0y - wy0 * s0x < 0.0f)
            {
                s0x = -s0x;
                s0y = -s0y;
            }

            // Hits if the circle holds an end point of an axis: W and −W via the mirrored tests,
            // then S2 and −S2.
            if ((wx0 - s0x) * (wx0 - s0x) + (wy0 - s0y) * (wy0 - s0y) <= xr)
                return true;
            if ((wx0 + s0x) * (wx0 + s0x) + (wy0 + s0y) * (wy0 + s0y) <= xr)
                return true;
            if ((s2x - s0x) * (s2x - s0x) + (s2y - s0y) * (s2y - s0y) <= xr)
                return true;
            if ((s2x + s0x) * (s2x + s0x) + (s2y + s0y) * (s2y + s0y) <= xr)
                return true;

            // In (a,b) coordinates these are a + b ≤ 1 and b − a ≤ 1. With b ≥ 0, the centre then
            // lies in the triangle W, S2, −W inscribed in the ellipse, so the shapes overlap.
            if ((s0x * (s2y - wy0) + s0y * (wx0 - s2x) <= s2y * wx0 - s2x * wy0) && (s0y * (wx0 + s2x) - s0x * (wy0 + s2y) <= s2y * wx0 - s2x * wy0))
                return true;
            // Hits if the circle reaches the chord from S2 to W: s0 projects between its end
            // points, and its squared distance to the line is within xr scaled by the chord length
            // squared.
            if (s0x * (wx0 - s2x) - s0y * (s2y - wy0) > s2x * (wx0 - s2x) - s2y * (s2y - wy0) && s0x * (wx0 - s2x) - s0y * (s2y - wy0) < wx0 * (wx0 - s2x) - wy0 * (s2y - wy0)
                && (s0x * (s2y - wy0) + s0y * (wx0 - s2x) - s2y * wx0 + s2x * wy0) * (s0x * (s2y - wy0) + s0y * (wx0 - s2x) - s2y * wx0 + s2x * wy0) <= xr * ((wx0 - s2x) * (wx0 - s2x) + (wy0 - s2y) * (wy0 - s2y)))
                return true;
            // The same test for the chord from −W to S2.
            if (s0x * (wx0 + s2x) + s0y * (wy0 + s2y) > -wx0 * (wx0 + s2x) - wy0 * (wy0 + s2y) && s0x * (wx0 + s2x) + s0y * (wy0 + s2y) < s2x * (wx0 + s2x) + s2y * (wy0 + s2y)
                && (s0y * (wx0 + s2x) - s0x * (wy0 + s2y) - s2y * wx0 + s2x * wy0) * (s0y * (wx0 + s2x) - s0x * (wy0 + s2y) - s2y * wx0 + s2x * wy0) <= xr * ((wx0 + s2x) * (wx0 + s2x) + (wy0 + s2y) * (wy0 + s2y)))
                return true;

            // If a corner of the bounding parallelogram (±W ± S2) lies inside the circle, only the
            // elliptical arc between that corner's two neighbouring axis points can decide. That
            // arc is refined.
            if ((s2x - wx0 - s0x) * (s2x - wx0 - s0x) + (s2y - wy0 - s0y) * (s2y - wy0 - s0y) <= xr)
                return _iterate(s0x, s0y, s2x, s2y, -wx0, -wy0, xr);
            if ((s2x + wx0 - s0x) * (s2x + wx0 - s0x) + (s2y + wy0 - s0y) * (s2y + wy0 - s0y) <= xr)
                return _iterate(s0x, s0y, wx0, wy0, s2x, s2y, xr);
            if ((wx0 - s2x - s0x) * (wx0 - s2x - s0x) + (wy0 - s2y - s0y) * (wy0 - s2y - s0y) <= xr)
                return _iterate(s0x, s0y, -s2x, -s2y, wx0, wy0, xr);
            if ((-wx0 - s2x - s0x) * (-wx0 - s2x - s0x) + (-wy0 - s2y - s0y) * (-wy0 - s2y - s0y) <= xr)
                return _iterate(s0x, s0y, -wx0, -wy0, -s2x, -s2y, xr);

            // Here −1 < a < 1 and 0 ≤ b < 1, so the centre lies inside the S2 half of the bounding
            // parallelogram. a < 0 (S2×s0 > 0) selects the arc from S2 to −W, and otherwise the
            // arc from W to S2.
            if (wx0 * s0y - wy0 * s0x < wx0 * s2y - wy0 * s2x && Math.Abs(s2x * s0y - s2y * s0x) < s2y * wx0 - s2x * wy0)
            {
                if (s2x * s0y - s2y * s0x > 0.0f)
                {
                    return _iterate(s0x, s0y, s2x, s2y, -wx0, -wy0, xr);
                }
                return _iterate(s0x, s0y, wx0, wy0, s2x, s2y, xr);
            }

            // The circle crosses the parallelogram side through S2 parallel to W. The projection
            // along W picks the arc from W to S2 or the arc from S2 to −W.
            if (wx0 * s0x + wy0 * s0y > wx0 * (s2x - wx0) + wy0 * (s2y - wy0)
                && wx0 * s0x + wy0 * s0y < wx0 * (s2x + wx0) + wy0 * (s2y + wy0)
                && (wx0 * s0y - wy0 * s0x - s2y * wx0 + s2x * wy0) * (wx0 * s0y - wy0 * s0x - s2y * wx0 + s2x * wy0) < xr * (wx0 * wx0 + wy0 * wy0))
            {
                if (wx0 * s0x + wy0 * s0y > wx0 * s2x + wy0 * s2y)
                {
                    return _iterate(s0x, s0y, wx0, wy0, s2x, s2y, xr);
                }
                return _iterate(s0x, s0y, s2x, s2y, -wx0, -wy0, xr);
            }

            // A second mirror so that a ≤ 0, which leaves only the side through −W to test.
            if (s2x * s0y - s2y * s0x < 0.0f)
            {
                s0x = -s0x;
                s0y = -s0y;
            }

            // The circle crosses the side through −W parallel to S2. It refines the arc from S2 to
            // −W when s0 lies past −W along S2, and otherwise the arc from −W to −S2.
            if (s2x * s0x + s2y * s0y > -s2x * (wx0 + s2x) - s2y * (wy0 + s2y)
                && s2x * s0x + s2y * s0y < s2x * (s2x - wx0) + s2y * (s2y - wy0)
                && (s2x * s0y - s2y * s0x - s2y * wx0 + s2x * wy0) * (s2x * s0y - s2y * s0x - s2y * wx0 + s2x * wy0) < xr * (s2x * s2x + s2y * s2y))
            {
                if (s2x * s0x + s2y * s0y > -s2x * wx0 - s2y * wy0)
                {
                    return _iterate(s0x, s0y, s2x, s2y, -wx0, -wy0, xr);
                }
                return _iterate(s0x, s0y, -wx0, -wy0, -s2x, -s2y, xr);
            }

            // The circle reaches neither the inscribed shape nor the bounding parallelogram.
            return false;
        }

        private static bool _iterate(double x, double y, double c0x, double c0y, double c2x, double c2y, double rr)
        {
            // Each pass halves the arc from c0 to c2. Index i matches the halved gap, so a quarter
            // arc starts at i = 1. The loop gives up after sm_dwMaxIterations passes.
            for (uint i = 1; i <= sm_dwMaxIterations; i++)
            {
                // c1 is the image of the arc midpoint. With c0 = (1,0) and c2 = (0,1) it is
                // (0.7071, 0.7071).
                double c1x = (c0x + c2x) * sm_aInnerPolygonCoef[i];
                double c1y = (c0y + c2y) * sm_aInnerPolygonCoef[i];
                double vx = x - c1x;
                double vy = y - c1y;
                double ux;

                if (vx * vx + vy * vy <= rr)
                    return true;

                ux = c2x - c1x;
                double uy = c2y - c1y;

                // Chord c1→c2. Callers pass c0 before c2 counter-clockwise about the origin when
                // hw0 and hw1 are positive, so u×v ≥ 0 places the centre on the ellipse side of
                // the chord. That side, or a distance within the radius, counts as a hit.
                if ((vx * ux + vy * uy) >= 0.0f && (vx * ux + vy * uy) <= (ux * ux + uy * uy))
                {
                    if ((vy * ux - vx * uy) >= 0.0f || rr * (ux * ux + uy * uy) >= (vy * ux - vx * uy) * (vy * ux - vx * uy))
                        return true;
                }
                ux = c0x - c1x;
                uy = c0y - c1y;
                // The same test for the chord from c1 to c0, where the inner side has the opposite
                // sign.
                if ((vx * ux + vy * uy) >= 0.0f && (vx * ux + vy * uy) <= (ux * ux + uy * uy))
                {
                    if ((vy * ux - vx * uy) <= 0.0f || rr * (ux * ux + uy * uy) >= (vy * ux - vx * uy) * (vy * ux - vx * uy))
                        return true;
                }
                // c3 is where the tangents at c0 and c1 meet. For the quarter arc above it is (1,
                // 0.4142).
                double c3x = (c0x + c1x) * sm_aOuterPolygonCoef[i];
                double c3y = (c0y + c1y) * sm_aOuterPolygonCoef[i];

                // The circle covers the outer corner between c0 and c1, so the search keeps the
                // half arc from c0 to c1.
                if ((c3x - x) * (c3x - x) + (c3y - y) * (c3y - y) < rr)
                {
                    c2x = c1x; c2y = c1y;
                    continue;
                }
                // Reflecting c3 through c1 gives the tangent corner between c1 and c2, because
                // both corners lie on the tangent at c1, equally far from it.
                double c4x = c1x - c3x + c1x;
                double c4y = c1y - c3y + c1y;
                if ((c4x - x) * (c4x - x) + (c4y - y) * (c4y - y) < rr)
                {
                    c0x = c1x; c0y = c1y;
                    continue;
                }
                // Tangent at c1. If the centre is on the inner side of this tangent or within the
                // radius of it, the projection picks which half to keep. Otherwise the circle
                // stays outside the tangent and cannot meet the arc.
                ux = c3x - c1x;
                uy = c3y - c1y;
                if ((vy * ux - vx * uy) <= 0.0f || rr * (ux * ux + uy * uy) > (vy * ux - vx * uy) * (vy * ux - vx * uy))
                {
                    if ((vx * ux + vy * uy) > 0.0f)
                    {
                        if (Math.Abs(vx * ux + vy * uy) <= (ux * ux + uy * uy) || (x - c3x) * (c0x - c3x) + (y - c3y) * (c0y - c3y) >= 0.0f)
                        {
                            c2x = c1x; c2y = c1y;
                            continue;
                        }
                    }
                    else if (-(vx * ux + vy * uy) <= (ux * ux + uy * uy) || (x - c4x) * (c2x - c4x) + (y - c4y) * (c2y - c4y) >= 0.0f)
                    {
                        c0x = c1x; c0y = c1y;
                        continue;
                    }
                }
                // No half can contain a contact, so the shapes are apart.
                return false;
            }
            return false;
        }
        #endregion
    }

    #region 中间数据类定义
    /// <summary>
    /// 矩形区域
    /// </summary>
    public struct SRectangle
    {
        public SRectangle(float fLeft, float fTop, float fRight, float fBottom)
        {
            m_fLeft = fLeft;
            m_fTop = fTop;
            m_fRight = fRight;
            m_fBottom = fBottom;
        }

        public float m_fLeft;
        public float m_fTop;
        public float m_fRight;
        public float m_fBottom;
    }

    #endregion

    /// <summary>
    /// 外围矩形信息
    /// </summary>
    public struct CAroundRectInfo
    {
        /// <summary>
        /// Only x and y come from the caller. Height is set to 0 and the ground type to Normal.
        /// </summary>
        public CAroundRectInfo(ushort wRectIndexX, ushort wRectIndexY,
            EPathDirection eDirection)
        {
            m_eDirection = eDirection;
            m_oRectIndex.m_dwX = wRectIndexX;
            m_oRectIndex.m_dwY = wRectIndexY;
            m_oRectIndex.m_fHeight = 0.0f;
            m_oRectIndex.m_eGroundType = LevelEditorBlock.GroundType.Normal;
        }

        public URectIndex m_oRectIndex;
        public EPathDirection m_eDirection;
    }

    /// <summary>
    /// Ordered by destination block ID, then X, then Y of the destination. m_dDistance takes no
    /// part in ordering or equality.
    /// </summary>
    public class SVisitedNode : IComparer<SVisitedNode>, IComparable
    {
        public ushort m_dwDestBlockID;
        public CFloatVector2 m_oDestPos;
        public double m_dDistance;

        public int CompareTo(object roVisitedNode2)
        {
            // The argument is cast directly, so an object of another type throws
            // InvalidCastException. Null throws when Compare reads its fields.
            return Compare(this, (SVisitedNode)roVisitedNode2);
        }

        public int Compare(SVisitedNode roVisitedNode1, SVisitedNode roVisitedNode2)
        {
            if (roVisitedNode1.m_dwDestBlockID < roVisitedNode2.m_dwDestBlockID)
            {
                return -1;
            }

            if (roVisitedNode1.m_dwDestBlockID == roVisitedNode2.m_dwDestBlockID)
            {
                if (roVisitedNode1.m_oDestPos.m_fX < roVisitedNode2.m_oDestPos.m_fX)
                {
                    return -1;
                }

                if (roVisitedNode1.m_oDestPos.m_fX == roVisitedNode2.m_oDestPos.m_fX)
                {
                    if (roVisitedNode1.m_oDestPos.m_fY < roVisitedNode2.m_oDestPos.m_fY)
                    {
                        return -1;
                    }
                    else if (roVisitedNode1.m_oDestPos.m_fY == roVisitedNode2.m_oDestPos.m_fY)
                    {
                        return 0;
                    }
                }
            }

            // Every case that is neither less nor equal lands here, including comparisons with NaN
            // coordinates, which can never be equal.
            return 1;
        }
    }

    /// <summary>
    /// Comparable search node chained to its predecessor through m_pPreCrossBlockNavNode. The
    /// constructor sets only the sequence number.
    /// </summary>
    public class CCrossBlockNavNode : System.IComparable
    {
        public CCrossBlockNavNode()
        {
            m_qwNavigateSeq = 0;
        }

        public ulong m_qwNavigateSeq;
        public ushort m_wCrossBlockNum;
        public double m_dDistance;
        public CCrossBlockNavInfo m_oCrossBlockNavInfo;
        public CCrossBlockNavNode m_pPreCrossBlockNavNode;

        public int CompareTo(object obj)
        {
            CCrossBlockNavNode pNode2 = (CCrossBlockNavNode)obj;

            // Fewer crossed blocks come first, then shorter distance, then destination ID, X and
            // Y. Nodes that match on all five compare as 0 even if their sequence or predecessor
            // differ, so a container ordered by this comparison treats them as equal.
            if (m_wCrossBlockNum < pNode2.m_wCrossBlockNum)
            {
                return -1;
            }
            else if (m_wCrossBlockNum == pNode2.m_wCrossBlockNum)
            {
                if (m_dDistance < pNode2.m_dDistance)
                {
                    return -1;
                }
                else if (m_dDistance == pNode2.m_dDistance)
                {
                    if (m_oCrossBlockNavInfo.m_dwDestBlockID < pNode2.m_oCrossBlockNavInfo.m_dwDestBlockID)
                    {
                        return -1;
                    }
                    else if (m_oCrossBlockNavInfo.m_dwDestBlockID == pNode2.m_oCrossBlockNavInfo.m_dwDestBlockID)
                    {
                        if (m_oCrossBlockNavInfo.m_oDestPos.m_fX < pNode2.m_oCrossBlockNavInfo.m_oDestPos.m_fX)
                        {
                            return -1;
                        }
                        else if (m_oCrossBlockNavInfo.m_oDestPos.m_fX == pNode2.m_oCrossBlockNavInfo.m_oDestPos.m_fX)
                        {
                            if (m_oCrossBlockNavInfo.m_oDestPos.m_fY < pNode2.m_oCrossBlockNavInfo.m_oDestPos.m_fY)
                            {
                                return -1;
                            }
                            else if (m_oCrossBlockNavInfo.m_oDestPos.m_fY == pNode2.m_oCrossBlockNavInfo.m_oDestPos.m_fY)
                            {
                                return 0;
                            }
                        }
                    }
                }
            }

            return 1;
        }
    }
}
