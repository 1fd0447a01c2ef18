/*
 * A 3D float position that mirrors the 2D vector and adds a view onto its X–Z plane, a
 * component-wise product and rotation by a quaternion. Both Equals overloads go through
 * op_Equality, which uses a per-component tolerance test. Table reads, binary marshalling and text
 * output all handle X, Y and Z in that fixed order, so that the reader and the writer stay in
 * step.
 */
using System;

namespace OBBENOR
{
	public struct CFloatVector3 : IEquatable<CFloatVector3>, ITableElement, IMarshallable, IConstructible
	{
		public float m_fX;
		public float m_fY;
		public float m_fZ;

		/// <summary>
		/// Maps X and Z onto the 2D X and Y. The setter writes only m_fX and m_fZ and leaves m_fY
		/// untouched.
		/// </summary>
		public CFloatVector2 PlaneCoord
		{
			get
			{
				return new CFloatVector2(this.m_fX, this.m_fZ);
			}
			set
			{
				this.m_fX = value.m_fX;
				this.m_fZ = value.m_fY;
			}
		}

		public CFloatVector3(float fX, float fY, float fZ)
		{
			this.m_fX = fX;
			this.m_fY = fY;
			this.m_fZ = fZ;
		}

		public override bool Equals(object obj)
		{
			return obj != null && obj is CFloatVector3 && CFloatVector3.op_Equality(this, (CFloatVector3)obj);
		}

		public bool Equals(CFloatVector3 other)
		{
			return CFloatVector3.op_Equality(this, other);
		}

		public override int GetHashCode()
		{
			return 0;
		}

		/// <summary>
		/// All three component differences must pass BlockDefine.zero_eps with a tolerance of about
		/// 0.01; failing on any one axis makes the result false.
		/// </summary>
		public static bool op_Equality(CFloatVector3 roPos1, CFloatVector3 roPos2)
		{
			return BlockDefine.zero_eps(roPos2.m_fX - roPos1.m_fX, 0.00999999977648258) && BlockDefine.zero_eps(roPos2.m_fY - roPos1.m_fY, 0.00999999977648258) && BlockDefine.zero_eps(roPos2.m_fZ - roPos1.m_fZ, 0.00999999977648258);
		}

		public static CFloatVector3 operator +(CFloatVector3 argA, CFloatVector3 argB)
		{
			return new CFloatVector3(argA.m_fX + argB.m_fX, argA.m_fY + argB.m_fY, argA.m_fZ + argB.m_fZ);
		}

		public static CFloatVector3 operator -(CFloatVector3 argA, CFloatVector3 argB)
		{
			return new CFloatVector3(argA.m_fX - argB.m_fX, argA.m_fY - argB.m_fY, argA.m_fZ - argB.m_fZ);
		}

		/// <summary>
		/// A component-wise product, not a dot or cross product: each axis is multiplied only by
		/// the same axis.
		/// </summary>
		public static CFloatVector3 operator *(CFloatVector3 argA, CFloatVector3 argB)
		{
			return new CFloatVector3(argA.m_fX * argB.m_fX, argA.m_fY * argB.m_fY, argA.m_fZ * argB.m_fZ);
		}

		/// <summary>
		/// Rotates by the quaternion (fX, fY, fZ, fW), which must have unit length or the result is
		/// scaled and distorted. It computes (2w²−1)v + 2w(q×v) + 2(q·v)q, with the factor 2 folded
		/// into the doubled components. Example: q = (0, 0, 0.7071, 0.7071) is a quarter turn about
		/// Z; on v = (1, 0, 0) it gives wSquaredHalf 0 and dot 0, so the result is (0, 1, 0).
		/// </summary>
		public CFloatVector3 Rotate(float fX, float fY, float fZ, float fW)
		{
			float doubleX = 2f * this.m_fX;
			float doubleY = 2f * this.m_fY;
			float doubleZ = 2f * this.m_fZ;
			float wSquaredHalf = fW * fW - 0.5f;
			float dot = fX * doubleX + fY * doubleY + fZ * doubleZ;
			return new CFloatVector3(doubleX * wSquaredHalf + (fY * doubleZ - fZ * doubleY) * fW + fX * dot, doubleY * wSquaredHalf + (fZ * doubleX - fX * doubleZ) * fW + fY * dot, doubleZ * wSquaredHalf + (fX * doubleY - fY * doubleX) * fW + fZ * dot);
		}

		public bool IsInvalid()
		{
			return float.IsNaN(this.m_fX) || float.IsNaN(this.m_fY) || float.IsNaN(this.m_fZ) || float.IsInfinity(this.m_fX) || float.IsInfinity(this.m_fY) || float.IsInfinity(this.m_fZ);
		}

		public override string ToString()
		{
			return string.Format("[{0}, {1}, {2}]", this.m_fX, this.m_fY, this.m_fZ);
		}

		public bool GetTableValue(ITabFile tab, int dwRow, string strTitle)
		{
			// Reads the columns strTitle + ".X", ".Y" and ".Z", with 0 as the default. The &&
			// chain stops at the first failed read, so the later fields keep their earlier values.
			return tab.GetFloat(dwRow, strTitle + ".X", 0f, out this.m_fX) && tab.GetFloat(dwRow, strTitle + ".Y", 0f, out this.m_fY) && tab.GetFloat(dwRow, strTitle + ".Z", 0f, out this.m_fZ);
		}

		/// <summary>
		/// Writes in X, Y, Z order; UnMarshal below must read in exactly this order.
		/// </summary>
		public COctetsStream Marshal(COctetsStream os)
		{
			os.Marshal(this.m_fX);
			os.Marshal(this.m_fY);
			os.Marshal(this.m_fZ);
			return os;
		}

		public COctetsStream UnMarshal(COctetsStream os)
		{
			os.UnMarshal(ref this.m_fX);
			os.UnMarshal(ref this.m_fY);
			os.UnMarshal(ref this.m_fZ);
			return os;
		}

		public void Constructor()
		{
			this.m_fX = 0f;
			this.m_fY = 0f;
			this.m_fZ = 0f;
		}

		public IStringBuilder MarshalString(IStringBuilder sb)
		{
			return sb.Marshal("m_fX = ").Marshal(this.m_fX).Marshal(", m_fY = ").Marshal(this.m_fY).Marshal(", m_fZ = ").Marshal(this.m_fZ);
		}

		/// <summary>
		/// Every component is NaN, so IsInvalid reports true for this value.
		/// </summary>
		public static CFloatVector3 INVALID = new CFloatVector3(float.NaN, float.NaN, float.NaN);
	}
}
