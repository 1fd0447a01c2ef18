/*
 * A 2D float position with tolerance-based equality, component-wise arithmetic, a check for
 * unusable values, and the table, binary and text hooks its interfaces require. Both Equals
 * overloads and both comparison operators use the same per-component tolerance test. Marshal and
 * UnMarshal must keep the same X-then-Y order so that a written value reads back intact.
 */
using System;



namespace OBBENOR
{
	public struct CFloatVector2 : IEquatable<CFloatVector2>, ITableElement, IMarshallable, IConstructible
	{
		public float m_fX;
		public float m_fY;
		public CFloatVector2(float fX, float fY)
		{
			this.m_fX = fX;
			this.m_fY = fY;
		}

		public override bool Equals(object obj)
		{
			return obj != null && obj is CFloatVector2 && this == (CFloatVector2)obj;
		}

		public bool Equals(CFloatVector2 other)
		{
			return this == other;
		}

		public override int GetHashCode()
		{
			// Equality is approximate and not transitive, so every value shares one hash code.
			return 0;
		}

		/// <summary>
		/// Both component differences must pass BlockDefine.zero_eps with a tolerance of about
		/// 0.01, so equality here is approximate rather than exact.
		/// </summary>
		public static bool operator ==(CFloatVector2 roPos1, CFloatVector2 roPos2)
		{
			return BlockDefine.zero_eps(roPos2.m_fX - roPos1.m_fX, 0.00999999977648258) && BlockDefine.zero_eps(roPos2.m_fY - roPos1.m_fY, 0.00999999977648258);
		}

		/// <summary>
		/// Written as the negation of the same test rather than by calling ==, so the two operators
		/// must be changed together.
		/// </summary>
		public static bool operator !=(CFloatVector2 roPos1, CFloatVector2 roPos2)
		{
			return !(BlockDefine.zero_eps(roPos2.m_fX - roPos1.m_fX, 0.00999999977648258) && BlockDefine.zero_eps(roPos2.m_fY - roPos1.m_fY, 0.00999999977648258));
		}

		public static CFloatVector2 operator +(CFloatVector2 argA, CFloatVector2 argB)
		{
			return new CFloatVector2(argA.m_fX + argB.m_fX, argA.m_fY + argB.m_fY);
		}

		public static CFloatVector2 operator -(CFloatVector2 argA, CFloatVector2 argB)
		{
			return new CFloatVector2(argA.m_fX - argB.m_fX, argA.m_fY - argB.m_fY);
		}

		public static CFloatVector2 operator *(CFloatVector2 argA, float argB)
		{
			return new CFloatVector2(argA.m_fX * argB, argA.m_fY * argB);
		}

		/// <summary>
		/// A NaN or an infinity in either component counts, so INVALID itself reports true.
		/// </summary>
		public bool IsInvalid()
		{
			return float.IsNaN(this.m_fX) || float.IsNaN(this.m_fY) || float.IsInfinity(this.m_fX) || float.IsInfinity(this.m_fY);
		}

		public override string ToString()
		{
			return string.Format("[{0}, {1}]", this.m_fX, this.m_fY);
		}

		/// <summary>
		/// Reads the columns named strTitle + ".X" and strTitle + ".Y", passing 0 as the default.
		/// The &amp;&amp; stops at the first failed read, so if reading X fails, m_fY keeps its
		/// earlier value.
		/// </summary>
		public bool GetTableValue(ITabFile tab, int dwRow, string strTitle)
		{
			return tab.GetFloat(dwRow, strTitle + ".X", 0f, out this.m_fX) && tab.GetFloat(dwRow, strTitle + ".Y", 0f, out this.m_fY);
		}

		public void Clear()
		{
			this.m_fX = 0f;
			this.m_fY = 0f;
		}

		/// <summary>
		/// Writes X then Y; UnMarshal reads in that same order, and the two must stay in step.
		/// </summary>
		public COctetsStream Marshal(COctetsStream os)
		{
			os.Marshal(this.m_fX);
			os.Marshal(this.m_fY);
			return os;
		}

		public COctetsStream UnMarshal(COctetsStream os)
		{
			os.UnMarshal(ref this.m_fX);
			os.UnMarshal(ref this.m_fY);
			return os;
		}

		/// <summary>
		/// Same reset as Clear: both components go back to the origin.
		/// </summary>
		public void Constructor()
		{
			this.m_fX = 0f;
			this.m_fY = 0f;
		}

		public IStringBuilder MarshalString(IStringBuilder sb)
		{
			return sb.Marshal("m_fX = ").Marshal(this.m_fX).Marshal(", m_fY = ").Marshal(this.m_fY);
		}

		public static CFloatVector2 INVALID = new CFloatVector2(float.NaN, float.NaN);
	}
}
