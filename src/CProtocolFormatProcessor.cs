/*
 * Frames, compresses, encrypts and sends protocol messages over a TCP link, and on receipt
 * rebuilds frames from arbitrary chunks and dispatches them. The two typed Send overloads build a
 * frame: a 4-byte ID word with flag bits, a 4-byte body length, an optional session ID and
 * sequence, then the payload. They pass it to the stream-level Send, which compresses the body,
 * encrypts the whole frame and hands it to the net server processor. _OnRecv reverses this and
 * keeps partial-frame state (header flag, ID, length, buffered bytes) on the CProtocolProcessor
 * between calls, so calls for one link must follow arrival order. A separate stream-link mode uses
 * a bare 4-byte length prefix, written by the byte-array Send and read by the second branch of
 * _OnRecv.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace OBBENOR
{
    /// <summary>
    /// Holds only a reusable send buffer; the per-link receive state and the compression and
    /// encryption objects live on the CProtocolProcessor passed to each call.
    /// </summary>
    class CProtocolFormatProcessor : IProtocolFormatProcessor
    {
        /// <summary>
        /// Created lazily from the net server of the first processor seen, and cleared at the start
        /// of each Send that builds into it, so its contents are valid only until the next Send on
        /// this instance; the compressing Send also resizes it in place.
        /// </summary>
        private COctetsStream m_oSendStream;

        /// <summary>
        /// Wraps a raw payload stream in a frame. Example: a non-zero session ID, sequence 7 and a
        /// 10-byte payload give bytes 0-3 = ID|0xA0000000, bytes 4-7 = 8+4+10 = 22, then the
        /// session ID, the sequence and the payload.
        /// </summary>
        public bool Send(ulong qwSessionID, CProtocolProcessor pProtocolProcessor, uint dwProtocolID, COctetsStream roOctetsStream, uint dwPtcSeq)
        {
            if (m_oSendStream == null)
            {
                m_oSendStream = pProtocolProcessor.GetNetServerProcessor().CreateOctetsStream();
            }
            m_oSendStream.Clear();

            uint dwNextProtocolID = dwProtocolID;

            // A zero session ID or sequence means absent: no flag bit is set and no field is
            // written, so the receiver skips it. The receiver treats bits 31 and 29 of the ID word
            // as these flags, so protocol IDs are expected to leave them clear.
            if (qwSessionID != 0)
            {
                dwNextProtocolID |= 0x80000000;
            }

            if (dwPtcSeq != 0)
            {
                dwNextProtocolID |= 0x20000000;
            }

            m_oSendStream.Marshal(dwNextProtocolID);

            // Records where the length word goes and writes a zero placeholder; dwBeginSize marks
            // the start of the counted region, so the length excludes the 8-byte header.
            uint dwPos = m_oSendStream.Size();
            uint dwIndex = 0;
            m_oSendStream.Marshal(dwIndex);
            uint dwBeginSize = m_oSendStream.Size();

            if (qwSessionID != 0)
            {
                m_oSendStream.Marshal(qwSessionID);
            }

            if (dwPtcSeq != 0)
            {                
                m_oSendStream.Marshal(dwPtcSeq);
            }
            
            m_oSendStream.PushBack(roOctetsStream.Data(), roOctetsStream.Size());
            // Backfills the length word with the count of bytes after the header, which covers the
            // session ID, the sequence and the payload.
            dwIndex = m_oSendStream.Size() - dwBeginSize;          
            m_oSendStream.Set(dwPos, dwIndex);
            
            // Delegates to the stream-level Send, which may compress and encrypt m_oSendStream in
            // place.
            return Send(pProtocolProcessor, m_oSendStream);
        }

        /// <summary>
        /// Same framing as the raw-payload overload, but the payload is marshalled from the CData
        /// object through IMarshallable instead of copied as bytes.
        /// </summary>
        public bool Send(ulong qwSessionID, CProtocolProcessor pProtocolProcessor, uint dwProtocolID, CData roProtocolData,uint dwPtcSeq)
        {
            if (null == m_oSendStream)
            {
                m_oSendStream = pProtocolProcessor.GetNetServerProcessor().CreateOctetsStream();
            }
            m_oSendStream.Clear();

           
            uint dwNextProtocolID = dwProtocolID;
            
            if (qwSessionID != 0)
            {
                dwNextProtocolID |= 0x80000000;
            }

            if (dwPtcSeq != 0)
            {
                dwNextProtocolID |= 0x20000000;
            }
            m_oSendStream.Marshal(dwNextProtocolID);
            uint dwPos = m_oSendStream.Size();
            uint dwIndex = 0;
            m_oSendStream.Marshal(dwIndex);
            uint dwBeginSize = m_oSendStream.Size();

            if (qwSessionID != 0)
            {
                m_oSendStream.Marshal(qwSessionID);
            }

            if (dwPtcSeq != 0)
            {                
                m_oSendStream.Marshal(dwPtcSeq);
            }

            m_oSendStream.Marshal((IMarshallable)roProtocolData);
            dwIndex = m_oSendStream.Size() - dwBeginSize;
            m_oSendStream.Set(dwPos, dwIndex);
            
            return Send(pProtocolProcessor, m_oSendStream);
        }

        /// <summary>
        /// Stream-link framing: a 4-byte length followed by the bytes, so 5 bytes go out as 9. It
        /// calls the net server directly instead of the stream-level Send, so no compression or
        /// encryption is applied; this matches the 4-byte-header branch of _OnRecv.
        /// </summary>
        public bool Send(CProtocolProcessor pProtocolProcessor, byte[] strStream)
        {
            if (null == m_oSendStream)
            {
                m_oSendStream = pProtocolProcessor.GetNetServerProcessor().CreateOctetsStream();
            }
            m_oSendStream.Clear();

            m_oSendStream.Marshal((UInt32)strStream.Length);
            m_oSendStream.PushBack(strStream);

            return pProtocolProcessor.m_pNetServerProcessor.Send(pProtocolProcessor.m_pPeerLink.GetTcpLinkID(), m_oSendStream.Data(), (int)m_oSendStream.Size());
        }
        /// <summary>
        /// Expects a complete frame with an 8-byte header and returns false without sending if the
        /// frame is shorter or its body exceeds MAX_PROTOCOL_LEN.
        /// </summary>
        public bool Send(CProtocolProcessor pProtocolProcessor, COctetsStream roSendStream)
        {
            if (roSendStream.Size() < 8)
            {
                return false;
            }
            if (roSendStream.Size() - 8 > ConfigDefine.MAX_PROTOCOL_LEN)
            {
                return false;
            }

            // Only the body is compressed. It is first copied to the processor's reusable
            // m_pSendBuf because the compressor writes its output back into this same stream at
            // offset 8.
            if (pProtocolProcessor.m_bCompress)
            {
                uint dwInLen = roSendStream.Size() - 8;
                if (pProtocolProcessor.m_pSendBuf == null || pProtocolProcessor.m_pSendBuf.Length < dwInLen)
                {
                    pProtocolProcessor.m_pSendBuf = new byte[dwInLen];
                }

                Array.Copy(roSendStream.Data(), 8, pProtocolProcessor.m_pSendBuf, 0, dwInLen);

                // Reserves twice the input plus 500 bytes for output, so a 100-byte body grows the
                // stream to 700 bytes. Afterwards the stream is trimmed to header plus compressed
                // size, and the length word at offset 4 is overwritten with that size.
                uint dwNeedCompressSize = 2 * dwInLen + 500;
                roSendStream.Resize(dwNeedCompressSize);

                int nCSize = pProtocolProcessor.m_pCompressor.Compress(pProtocolProcessor.m_pSendBuf, 0, (int)dwInLen, roSendStream.Data(), 8);

                roSendStream.Resize((uint)(nCSize + 8));
                roSendStream.Set(4, nCSize);
            }

            // Encryption covers the whole frame, header included, which matches _OnRecv decrypting
            // each raw chunk before it parses any header.
            if (pProtocolProcessor.m_bSecurity)
            {
                pProtocolProcessor.m_pEncryptor.Update(roSendStream.Data(), roSendStream.Size());
            }

            // Checked again because compression can make the body larger than the first check
            // allowed.
            if (roSendStream.Size() - 8 > ConfigDefine.MAX_PROTOCOL_LEN)
            {
                return false;
            }

            return pProtocolProcessor.m_pNetServerProcessor.Send(pProtocolProcessor.m_pPeerLink.GetTcpLinkID(), roSendStream.Data(), (int)roSendStream.Size());
        }

        /// <summary>
        /// Consumes nInputLen bytes of pData from nInputBeginIndex; they may hold part of a frame,
        /// one frame or several. Partial headers and bodies are buffered in m_oRecvStream, and
        /// m_bhasReadHead records whether the header is already parsed, so the next call resumes
        /// where this one stopped. On malformed input the link is closed and the method returns.
        /// </summary>
        public void _OnRecv(CProtocolProcessor pProtocolProcessor, byte[] pData, int nInputBeginIndex, int nInputLen, bool bNeedDecrypt)
        {
            // nBeginIndex and nLen track the unconsumed part of the input as each frame is taken
            // off.
            int nBeginIndex = nInputBeginIndex;
            int nLen = nInputLen;

            if (!pProtocolProcessor.StreamLink)
            {
                // The whole chunk is decrypted in place once, before framing, so every frame in it
                // is plaintext when parsed.
                if (bNeedDecrypt && pProtocolProcessor.m_bSecurity)
                {
                    pProtocolProcessor.m_pDecryptor.Update(pData, (uint)nInputBeginIndex, (uint)nInputLen);
                }

                while (nLen > 0)
                {
                    // After the header step this holds the input left over once any header bytes
                    // taken in this iteration are removed.
                    int dwNeedReadLen = nLen;
                    if (!pProtocolProcessor.m_bhasReadHead)
                    {
                        // A new header must start at read position 0; m_oRecvStream is cleared
                        // after each dispatched frame, so any other position means the buffer
                        // state is inconsistent and the link is closed.
                        if (pProtocolProcessor.m_oRecvStream.GetCurReadPos() != 0)
                        {
                            CLogProcessor.Instance().LOG_CRI("pProtocolProcessor.m_oRecvStream.GetCurReadPos() != 0 Close, last ptc {0}", pProtocolProcessor.m_dwNextProtocolID);
                            pProtocolProcessor.m_pNetServerProcessor.Close(pProtocolProcessor.m_pPeerLink.GetTcpLinkID());
                            return;
                        }

                        if (pProtocolProcessor.m_oRecvStream.Size() < 8)
                        {
                            // Takes only enough bytes to complete the 8-byte header. Example: with
                            // 3 header bytes buffered and 20 input bytes, 5 are taken and 15
                            // remain; with 3 buffered and 2 input, both are taken and the method
                            // returns below to wait for more.
                            int nNeedData = ((int)(nLen + pProtocolProcessor.m_oRecvStream.Size()) >= 8) ? (int)(8 - pProtocolProcessor.m_oRecvStream.Size()) : (int)nLen;
                            pProtocolProcessor.m_oRecvStream.PushBack(pData, (uint)nBeginIndex, (uint)nNeedData);
                            dwNeedReadLen = nLen - nNeedData;
                        }

                        if (pProtocolProcessor.m_oRecvStream.Size() >= 8)
                        {
                            pProtocolProcessor.m_oRecvStream.UnMarshal(ref pProtocolProcessor.m_dwNextProtocolID);
                            pProtocolProcessor.m_oRecvStream.UnMarshal(ref pProtocolProcessor.m_dwNextProtocolLen);

                            // Bit 31 flags a session ID and bit 29 a sequence; both are stripped
                            // so m_dwNextProtocolID holds the bare ID. After parsing, the read
                            // position is 8 and no body bytes are buffered yet.
                            if ((pProtocolProcessor.m_dwNextProtocolID & 0x80000000) != 0)
                            {
                                pProtocolProcessor.m_bHasNetSessionID = true;
                            }
                            else
                            {
                                pProtocolProcessor.m_bHasNetSessionID = false;
                            }
                            pProtocolProcessor.m_dwNextProtocolID &= 0x7fffffff;

                            if ((pProtocolProcessor.m_dwNextProtocolID & 0x20000000) != 0)
                            {
                                pProtocolProcessor.m_bHasPtcSeq = true;
                            }
                            else
                            {
                                pProtocolProcessor.m_bHasPtcSeq = false;
                            }
                            pProtocolProcessor.m_dwNextProtocolID &= 0xdfffffff;

                            pProtocolProcessor.m_bhasReadHead = true;
                        }
                        else
                        {
                            return;
                        }
                    }

                    // The length comes from the peer, so an oversized value closes the link
                    // instead of being buffered.
                    if (pProtocolProcessor.m_dwNextProtocolLen > ConfigDefine.MAX_PROTOCOL_LEN)
                    {
                        pProtocolProcessor.m_pNetServerProcessor.Close(pProtocolProcessor.m_pPeerLink.GetTcpLinkID());
                        return;
                    }

                    // With the header complete but no input left, wait for the next call; a
                    // zero-length body falls through and is dispatched at once.
                    if (pProtocolProcessor.m_dwNextProtocolLen > 0 && 0 == dwNeedReadLen)
                    {
                        return;
                    }

                    // Available body bytes are the remaining input plus whatever is already
                    // buffered past the read position. If that falls short, all remaining input is
                    // buffered and the method returns.
                    if (pProtocolProcessor.m_dwNextProtocolLen > (dwNeedReadLen + pProtocolProcessor.m_oRecvStream.Size()
                        - pProtocolProcessor.m_oRecvStream.GetCurReadPos()))
                    {
                        pProtocolProcessor.m_oRecvStream.PushBack(pData, (uint)(nBeginIndex + nLen - dwNeedReadLen), (uint)dwNeedReadLen);
                        return;
                    }

                    COctetsStream roSwapStream = null;

                    // nCurDescLen is how many more body bytes the input must supply. Example: a
                    // 10-byte body with 4 already buffered takes 6 from the input, starting right
                    // after any header bytes consumed in this iteration.
                    int nHeadReadLen = nLen - dwNeedReadLen;
                    int nCurDescLen = (int)(pProtocolProcessor.m_dwNextProtocolLen - (pProtocolProcessor.m_oRecvStream.Size() - pProtocolProcessor.m_oRecvStream.GetCurReadPos()));
                    pProtocolProcessor.m_oRecvStream.PushBack(pData, (uint)(nBeginIndex + nHeadReadLen), (uint)nCurDescLen);
                    // Reset before processing so the next frame in the loop starts with a header
                    // read.
                    pProtocolProcessor.m_bhasReadHead = false;

                    // Decompresses into the static m_oRecvStream2, shared by every processor. It
                    // starts at four times the size of m_oRecvStream and doubles, capped at
                    // MAX_PROTOCOL_LEN, while UnCompress returns a negative value; a failure at
                    // the cap closes the link.
                    if (pProtocolProcessor.m_bCompress)
                    {
                        if (CProtocolProcessor.m_oRecvStream2 == null)
                        {
                            CProtocolProcessor.m_oRecvStream2 = pProtocolProcessor.GetNetServerProcessor().CreateOctetsStream();
                        }
                        CProtocolProcessor.m_oRecvStream2.Clear();
                        CProtocolProcessor.m_oRecvStream2.Resize(4 * pProtocolProcessor.m_oRecvStream.Size());

                        int ret_len = 0;
                        while (true)
                        {
                            ret_len = pProtocolProcessor.m_pCompressor.UnCompress(pProtocolProcessor.m_oRecvStream.Data(),
                                (int)pProtocolProcessor.m_oRecvStream.GetCurReadPos(),
                                (int)(pProtocolProcessor.m_oRecvStream.Size() - pProtocolProcessor.m_oRecvStream.GetCurReadPos()),
                                CProtocolProcessor.m_oRecvStream2.Data());

                            if (ret_len >= 0)
                            {
                                break;
                            }

                            if (CProtocolProcessor.m_oRecvStream2.Size() >= ConfigDefine.MAX_PROTOCOL_LEN)
                            {
                                pProtocolProcessor.m_pNetServerProcessor.Close(pProtocolProcessor.m_pPeerLink.GetTcpLinkID());
                                return;
                            }

                            uint dwNewLen = 2 * CProtocolProcessor.m_oRecvStream2.Size();
                            if (dwNewLen > ConfigDefine.MAX_PROTOCOL_LEN)
                            {
                                dwNewLen = ConfigDefine.MAX_PROTOCOL_LEN;
                            }
                            CProtocolProcessor.m_oRecvStream2.Resize(dwNewLen);
                        }

                        // Trimmed to the decompressed length so the unmarshalling below sees only
                        // the body.
                        CProtocolProcessor.m_oRecvStream2.Resize((uint)ret_len);
                        roSwapStream = CProtocolProcessor.m_oRecvStream2;
                    }
                    else
                    {
                        // Uncompressed bodies are read straight from m_oRecvStream, starting after
                        // the header.
                        roSwapStream = pProtocolProcessor.m_oRecvStream;
                    }

                    // The session ID is read only to move past it; its value is not used here. If
                    // UnMarshal throws, the link is closed.
                    if (pProtocolProcessor.m_bHasNetSessionID)
                    {
                        UInt64 qwSessionID = 0;
                        try
                        {
                            roSwapStream.UnMarshal(ref qwSessionID);
                        }
                        catch
                        {
                            pProtocolProcessor.m_pNetServerProcessor.Close(pProtocolProcessor.m_pPeerLink.GetTcpLinkID());
                            return;
                        }
                    }

                    UInt32 dwPtcSeq = 0;
                    if (pProtocolProcessor.m_bHasPtcSeq)
                    {
                        try
                        {
                            roSwapStream.UnMarshal(ref dwPtcSeq);
                        }
                        catch
                        {
                            pProtocolProcessor.m_pNetServerProcessor.Close(pProtocolProcessor.m_pPeerLink.GetTcpLinkID());
                            return;
                        }
                    }

                    // Bit 30 is also masked off before lookup. Whether a protocol template, an RPC
                    // template, or neither is registered decides how the body is processed.
                    UInt32 dwPtcID = pProtocolProcessor.m_dwNextProtocolID & 0xBFFFFFFF;
                    CProtocol pProtocol = pProtocolProcessor.m_pNetServerProcessor.GetProtocolInfoMgr().GetProtocolTemplate(dwPtcID);

                    CRpc pRpc = pProtocolProcessor.m_pNetServerProcessor.GetProtocolInfoMgr().GetRpcTemplate(dwPtcID);

                    pProtocolProcessor.m_pNetServerProcessor.NetworkCallBack.OnRecvPtc();

                    bool bCanRecvPtc = false;
                    // The link is closed only when CanRecvPtc returns false and leaves bCanRecvPtc
                    // false. If bCanRecvPtc comes back true, the frame is not processed here but
                    // is still consumed; if the call returns true with bCanRecvPtc false,
                    // processing continues.
                    if (!pProtocolProcessor.m_pNetServerProcessor.NetworkCallBack.CanRecvPtc(
                        pProtocolProcessor.m_pPeerLink.GetTcpLinkID(), dwPtcSeq, out bCanRecvPtc) && !bCanRecvPtc)
                    {
                        pProtocolProcessor.m_pNetServerProcessor.Close(pProtocolProcessor.m_pPeerLink.GetTcpLinkID());
                        return;
                    }

                    if (!bCanRecvPtc)
                    {
                        bool bRet = false;
                        if (null == pProtocol && null != pRpc)
                        {
                            // Non-cacheable templates are replaced by a fresh instance before
                            // processing; cacheable ones are used as the manager returned them.
                            if (!pRpc.IsCanCache())
                            {
                                pRpc = pRpc.Create();
                            }
                            bRet = pProtocolProcessor._ProcessRpc(roSwapStream, pRpc);
                        }
                        else if (null != pProtocol && null == pRpc)
                        {
                            if (!pProtocol.IsCanCache())
                            {
                                pProtocol = (CProtocol)pProtocol.CreateData();
                            }
                            bRet = pProtocolProcessor._ProcessProtocol(roSwapStream, pProtocol);
                        }

                        else
                        {
                            // Reached when neither template exists or both do; the Lua function
                            // IsRpc decides, and a null or empty result counts as not an RPC.
                            object[] values = pProtocolProcessor.m_pNetServerProcessor.NetworkCallBack.CallLuaFunction("IsRpc", dwPtcID);
                            bool isrpc = false;
                            if (values != null && values.Length >= 1)
                            {
                                isrpc = (bool)values[0];
                            }

                            if (isrpc)
                            {
                                bRet = pProtocolProcessor._ProcessLuaRpc(dwPtcID, roSwapStream, null);

                            }
                            else
                            {
                                bRet = pProtocolProcessor._ProcessLuaProtocol(dwPtcID, roSwapStream, null, out values);

                                // A Lua protocol that processed successfully is also posted
                                // through the dispatcher to its registered handlers, but only when
                                // Lua returned at least two values; the second value is passed
                                // along with the message.
                                if (bRet)
                                {
                                    List<ProtocolHandlerDelegate> list = pProtocolProcessor.m_pNetServerProcessor.ProtocolCfgMgr.GetProtocolHandlerDelegate(dwPtcID);

                                    if (list != null && list.Count > 0 && values != null && values.Length > 1)
                                    {
                                        ProtocolProcessMessage msg = new ProtocolProcessMessage(list, dwPtcID, values[1], null);
                                        pProtocolProcessor.GetNetServerProcessor().Dispatcher.PostMessage(msg);
                                    }
                                }
                            }
                        }

                        // Failures are logged with the template name when one exists; the link
                        // stays open and parsing continues with the next frame.
                        if (!bRet)
                        {
                            string strName = "";
                            if (null != pProtocol)
                            {
                                strName = pProtocol.GetName();
                            }
                            else if (null != pRpc)
                            {
                                strName = pRpc.GetName();
                            }
                            CLogProcessor.Instance().LOG_CRI("Process Error ProtocolID:{0}, {1}", dwPtcID, strName);
                        }
                    }

                    // Clearing leaves the buffer empty for the next header check, and the indices
                    // skip the header and body bytes taken from this input.
                    pProtocolProcessor.m_oRecvStream.Clear();
                    nBeginIndex = nBeginIndex + nHeadReadLen + nCurDescLen;
                    nLen = nLen - nHeadReadLen - nCurDescLen;
                }
            }
            else
            {
                // Stream-link mode uses a 4-byte length header with no ID, flags, decryption or
                // decompression, and buffers partial data by the same rules as the branch above.
                int dwNeedReadLen = nLen;
                if (!pProtocolProcessor.m_bhasReadHead)
                {
                    if (pProtocolProcessor.m_oRecvStream.GetCurReadPos() != 0)
                    {
                        pProtocolProcessor.m_pNetServerProcessor.Close(pProtocolProcessor.m_pPeerLink.GetTcpLinkID());
                        return;
                    }

                    if (pProtocolProcessor.m_oRecvStream.Size() < 4)
                    {
                        int nNeedData = ((int)(nLen + pProtocolProcessor.m_oRecvStream.Size()) >= 4) ? (int)(4 - pProtocolProcessor.m_oRecvStream.Size()) : (int)nLen;
                        pProtocolProcessor.m_oRecvStream.PushBack(pData, (uint)nBeginIndex, (uint)nNeedData);
                        dwNeedReadLen = nLen - nNeedData;
                    }

                    if (pProtocolProcessor.m_oRecvStream.Size() >= 4)
                    {
                        pProtocolProcessor.m_oRecvStream.UnMarshal(ref pProtocolProcessor.m_dwNextProtocolLen);

                        pProtocolProcessor.m_bhasReadHead = true;
                    }
                    else
                    {
                        return;
                    }
                }

                if (pProtocolProcessor.m_dwNextProtocolLen > ConfigDefine.MAX_PROTOCOL_LEN)
                {
                    pProtocolProcessor.m_pNetServerProcessor.Close(pProtocolProcessor.m_pPeerLink.GetTcpLinkID());
                    return;
                }

                if (pProtocolProcessor.m_dwNextProtocolLen > 0 && 0 == dwNeedReadLen)
                {
                    return;
                }

                if (pProtocolProcessor.m_dwNextProtocolLen > (dwNeedReadLen + pProtocolProcessor.m_oRecvStream.Size()
                    - pProtocolProcessor.m_oRecvStream.GetCurReadPos()))
                {
                    // nInputBeginIndex + nInputLen - dwNeedReadLen is the position just after the
                    // header bytes taken, since this branch does not advance nBeginIndex before
                    // here.
                    pProtocolProcessor.m_oRecvStream.PushBack(pData, (uint)(nInputBeginIndex + nInputLen - dwNeedReadLen), (uint)dwNeedReadLen);

                    return;
                }

                int nHeadReadLen = nLen - dwNeedReadLen;
                int nCurDescLen = (int)(pProtocolProcessor.m_dwNextProtocolLen - (pProtocolProcessor.m_oRecvStream.Size() - pProtocolProcessor.m_oRecvStream.GetCurReadPos()));
                pProtocolProcessor.m_oRecvStream.PushBack(pData, (uint)(nInputBeginIndex + nInputLen - dwNeedReadLen), (uint)nCurDescLen);

                pProtocolProcessor.m_bhasReadHead = false;

                // Copies the complete body into a new array and hands it to OnRecvStream with the
                // link ID.
                byte[] pbyData = new byte[pProtocolProcessor.m_oRecvStream.Size() - pProtocolProcessor.m_oRecvStream.GetCurReadPos()];
                pProtocolProcessor.m_oRecvStream.PopFront(pbyData, pbyData.Length);

                pProtocolProcessor.GetNetServerProcessor().NetworkCallBack.OnRecvStream(pProtocolProcessor.PeerLink.GetTcpLinkID(), pbyData);

                pProtocolProcessor.m_oRecvStream.Clear();

                // Leftover input is handled by recursion, one level per further frame, with
                // decryption not requested again.
                if (nLen - nHeadReadLen - nCurDescLen > 0)
                {
                    _OnRecv(pProtocolProcessor, pData, nBeginIndex + nHeadReadLen + nCurDescLen, nLen - nHeadReadLen - nCurDescLen, false);
                }
            }
        }
    }
}
