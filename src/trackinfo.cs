/*
 * Loads movement tracks from binary files and samples them over time. CTrackInfo parses a file
 * into frames sorted by millisecond, each with a distance r, an angle theta, a height h and a
 * facing. TrackRange walks two enumerators over those frames and interpolates position, height and
 * facing between the pair bracketing the requested time. GetPos advances the enumerators while
 * GetHeight and GetFace read them as they stand, so GetPos must come first for each time and times
 * must not decrease.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace OBBENOR
{
    public struct TrackFrame
    {
        public TrackFrame(uint ms1 = 0, float r1 = 0, float theta1 = 0, float h1 = 0, float face1 = 0)
        {
            ms    = ms1;
            r     = r1;
            theta = theta1;
            h     = h1;
            // Facing is normalised by BlockDefine.To360Angle; the other fields are stored as
            // given.
            face  = (float)BlockDefine.To360Angle(face1);
        }

        public uint ms;
        public float r;
        public float theta;
        public float h;
        public float face;
    }

    public class TrackRange
    {
        public TrackRange(CTrackInfo trackinfo,float fCutScale=1.0f)
        {
            m_fCutScale = fCutScale;
            // Every query scales its time by fCutScale and clamps it to the scaled duration: with
            // scale 0.5 and duration 1000, a query for 1200 ms becomes 600, clamped to 500.
            m_dwMaxMS   = (uint)(trackinfo.Duration * fCutScale);
            m_bOver = false;

            left    = trackinfo.GetEnumerator();
            right   = trackinfo.GetEnumerator();
            // right is moved onto the first frame; if its key does not exceed left's current key,
            // both step forward once so right stays ahead of left.
            if (right.MoveNext() && right.Current.Key <= left.Current.Key)
            {
                left.MoveNext();
                right.MoveNext();
            }

            Track = trackinfo.Track;
        }

        public CFloatVector2 GetPos(uint ms, float theta)
        {
            ms = (uint)(ms*m_fCutScale);
            if (ms > m_dwMaxMS)
                ms = m_dwMaxMS;

            // The enumerators only move forward, both stepping one frame while ms lies beyond
            // right; a later smaller ms is not rewound and falls into the fallback below.
            while (!m_bOver && (ms > right.Current.Key && right.MoveNext()))
                left.MoveNext();

            // A key of 0 on right is taken to mean it ran past the last frame: right is set from
            // left and stepped once, and m_bOver stops further advancing.
            if (right.Current.Key == 0)
            {
                right = left;
                right.MoveNext();
                m_bOver = true;
            }
            // Outside the bracketing pair, or when left is not before right, right's frame is used
            // with no interpolation.
            if (left.Current.Key > ms || (ms > right.Current.Key) || left.Current.Key >= right.Current.Key)
            {
                return new CFloatVector2(right.Current.Value.r * (float)BlockDefine.Cos(BlockDefine.To360Angle(theta+ right.Current.Value.theta)), 
                                   right.Current.Value.r * (float)BlockDefine.Sin(BlockDefine.To360Angle(theta+ right.Current.Value.theta)));
            }

            CFloatVector2 left_pos, right_pos, res_pos;
            float delt_height;

            // Each frame turns from polar form, distance r at the given theta plus the frame's
            // theta, into x and y, and the two points are blended linearly.
            left_pos = new CFloatVector2(left.Current.Value.r * (float)BlockDefine.Cos(BlockDefine.To360Angle(theta+left.Current.Value.theta)),
                                  left.Current.Value.r * (float)BlockDefine.Sin(BlockDefine.To360Angle(theta+left.Current.Value.theta)));

            right_pos = new CFloatVector2(right.Current.Value.r * (float)BlockDefine.Cos(BlockDefine.To360Angle(theta+right.Current.Value.theta)),
                                 right.Current.Value.r * (float)BlockDefine.Sin(BlockDefine.To360Angle(theta+right.Current.Value.theta)));

            // Fraction of the way from left to right: keys 100 and 300 with ms 150 give 50 / 200 =
            // 0.25.
            delt_height = (ms-left.Current.Key) / (float)(right.Current.Key - left.Current.Key);

            res_pos = left_pos + (right_pos - left_pos) * delt_height;

            return res_pos;
        }

        public float GetHeight(uint ms)
        {
            // Uses the enumerator positions left by the last GetPos call and does not advance
            // them.
            ms = (uint)(ms * m_fCutScale);
            if (ms > m_dwMaxMS)
                ms = m_dwMaxMS;

            if (left.Current.Key > ms || (ms > right.Current.Key) || left.Current.Key >= right.Current.Key)
            {
                return right.Current.Value.h;
            }

            float left_h, right_h, delt_ms, height;

            left_h = left.Current.Value.h;

            right_h = right.Current.Value.h;

            delt_ms = (ms-left.Current.Key) / (float)(right.Current.Key - left.Current.Key);

            height = left_h + (right_h - left_h) * delt_ms;

            return height;
        }

        public float GetFace(uint ms)
        {
            ms = (uint)(ms * m_fCutScale);
            if (ms > m_dwMaxMS)
                ms = m_dwMaxMS;

            if (left.Current.Key > ms || (ms > right.Current.Key) || left.Current.Key >= right.Current.Key)
            {
                return right.Current.Value.face;
            }

            float left_f, right_f, delt_ms;

            left_f = left.Current.Value.face;

            right_f = right.Current.Value.face;

            // When the facings differ by more than 180, the smaller gains 360 so the blend takes
            // the short way: 350 and 10 become 350 and 370, and halfway gives 360 before
            // To360Angle.
            if (Math.Abs(left_f-right_f) > 180.0f)
            {
                if (left_f < right_f)
                    left_f += 360.0f;
                else
                    right_f += 360.0f;
            }

            delt_ms = (ms-left.Current.Key) / (float)(right.Current.Key - left.Current.Key);

            return (float)BlockDefine.To360Angle(left_f + (right_f - left_f) * delt_ms);
        }

        private float m_fCutScale;

        public string Track { get; set; }
        private uint m_dwMaxMS;

        private SortedDictionary<uint, TrackFrame>.Enumerator left;
        private SortedDictionary<uint, TrackFrame>.Enumerator right;
        /// <summary>
        /// Set once right has run past the end and never cleared for this range.
        /// </summary>
        private bool m_bOver;
    }

      
    public class CTrackInfo
    {
        public CTrackInfo()
        {
            m_dwFrameCnt = 0;
        }

        public bool Init(IFileReader pFileReader, string pszFileName)
        {
            if (null == pszFileName)
            {
                CLogProcessor.Instance().LOG_CRI("Init Fail, null == pszFileName");
                return false;
            }

            string strFilePath = pszFileName;
            if ("" == strFilePath)
            {
                CLogProcessor.Instance().LOG_CRI("Init Fail, \"\" == strFilePath");
                return false;
            }

            // pFileReader opens and closes the file; each failure is logged through CLogProcessor
            // and returns false, leaving fields already set as they are.
            FileStream pFile = pFileReader.OpenFile(strFilePath);
            if (null == pFile)
            {
                CLogProcessor.Instance().LOG_CRI("Init Fail, Open File {0} Fail!", strFilePath);
                return false;
            }
            m_strName = strFilePath;
            m_strTrack = System.IO.Path.GetFileNameWithoutExtension(strFilePath);
            uint dwFileLength = (uint)pFile.Length;
            byte[] buffer = new byte[dwFileLength];
            // The whole file is read in one Read call, and a short read counts as failure.
            if (pFile.Read(buffer, 0, (int)dwFileLength) != dwFileLength)
            {
                pFileReader.CloseFile(pFile);
                CLogProcessor.Instance().LOG_CRI("Init Fail, File {0} Read Error!", strFilePath);
                return false;
            }

            pFileReader.CloseFile(pFile);

            // Layout: a 4-byte frame count, then one 20-byte record per frame (uint ms, float r,
            // theta, h, face), read in the machine's byte order by BitConverter; the size must
            // match exactly, so 3 frames need 64 bytes.
            if (dwFileLength < 4)
            {
                CLogProcessor.Instance().LOG_CRI("Init Fail, File {0} Read Error Wrong Size!", strFilePath);
                return false;
            }

            m_dwFrameCnt = BitConverter.ToUInt32(buffer, 0);

            if(dwFileLength != m_dwFrameCnt*20 + 4)
            {
                CLogProcessor.Instance().LOG_CRI("Init Fail, File {0} Read Error Wrong Size!", strFilePath);
                return false;
            }

            m_oMapTrackFrames = new SortedDictionary<uint, TrackFrame>();

            int offset = 4;
            for (uint i = 0; i < m_dwFrameCnt; ++i)
            {
                TrackFrame temp = new TrackFrame(BitConverter.ToUInt32(buffer, offset),
                    BitConverter.ToSingle(buffer, offset + 4),
                    BitConverter.ToSingle(buffer, offset + 8),
                    BitConverter.ToSingle(buffer, offset + 12),
                    BitConverter.ToSingle(buffer, offset + 16));
                
                // Add throws on a duplicate ms key, so frame times must be unique.
                m_oMapTrackFrames.Add(temp.ms, temp);

                // Duration, DestDistance and DestHeight come from the last record in file order,
                // which holds the largest key only when the file is sorted.
                m_dwDuration = temp.ms;
                m_fDestDistance = temp.r;
                m_fDestHeight = temp.h;

                offset += 20;
            }
            
            return true;
        }

        public SortedDictionary<uint, TrackFrame>.Enumerator GetEnumerator()
        {
            // Each call returns a fresh enumerator; TrackRange takes two of them.
            return m_oMapTrackFrames.GetEnumerator();
        }
        public uint Duration
        {
            get
            {
                return m_dwDuration;
            }
        }

        public float DestDistance
        {
            get
            {
                return m_fDestDistance;
            }
        }

        public float DestHeight
        {
            get
            {
                return m_fDestHeight;
            }
        }

        public string Track
        {
            get
            {
                return m_strTrack;
            }
        }

        private uint m_dwFrameCnt;
        private uint m_dwDuration;
        private float m_fDestDistance;
        private float m_fDestHeight;
        private SortedDictionary<uint, TrackFrame> m_oMapTrackFrames;
        private string m_strName="";
        private string m_strTrack="";
    }
}
