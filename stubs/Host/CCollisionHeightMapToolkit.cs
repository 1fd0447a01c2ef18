/*
 * Stand-in for the host's collision height map (the game engine's terrain), which can't be had
 * here: flat ground at height 0 everywhere. GetHeight gives the ground point under (x, z) as
 * (x, 0, z). A caller's scene sets it into CSceneBase.m_oHeightMapToolkit.
 */
namespace OBBENOR
{
    public class CCollisionHeightMapToolkit
    {
        public bool GetHeight(float x, float z, out CFloatVector3 highestPoint)
        {
            highestPoint = new CFloatVector3(x, 0f, z);
            return true;
        }
    }
}
