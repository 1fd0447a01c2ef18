/*
 * Round-trips values through COctetsStream, reading them back from the same stream in the order
 * they were written, and checks with eos that nothing is left over. It covers scalars, strings,
 * compact unsigned integers and their byte widths, dictionaries, octets, marshallable objects and
 * ListDictionary. It also covers the exceptions raised when a length prefix runs past the end of
 * the stream.
 */
using System;
using System.Collections.Generic;
using OBBENOR.common;
using Xunit;

namespace OBBENOR.Tests
{
    public class SerializationTests
    {
        [Fact]
        public void ScalarsStringsAndCompactUintsRoundTrip()
        {
            // Each pair is the largest value of one compact width followed by the smallest of the
            // next: 0x7f/0x80, 0x3fff/0x4000 and 0x1fffffff/0x20000000.
            uint[] adwEdges = { 0x7f, 0x80, 0x3fff, 0x4000, 0x1fffffff, 0x20000000 };
            var os = new COctetsStream();
            // The string contains a non-ASCII character, so a multi-byte character must survive
            // the round trip.
            os.Marshal(true).Marshal((sbyte)-5).Marshal((short)-300).Marshal(-70000).Marshal(-5000000000L)
              .Marshal(4000000000u).Marshal(1.5f).Marshal(-2.25).Marshal("héllo");
            foreach (uint dwEdge in adwEdges)
            {
                os.PushBackCompactUint32(dwEdge);
            }

            Assert.True(os.UnMarshalBoolean());
            Assert.Equal(-5, os.UnMarshalSByte());
            Assert.Equal(-300, os.UnMarshalInt16());
            Assert.Equal(-70000, os.UnMarshalInt32());
            Assert.Equal(-5000000000L, os.UnMarshalInt64());
            Assert.Equal(4000000000u, os.UnMarshalUInt32());
            Assert.Equal(1.5f, os.UnMarshalSingle());
            Assert.Equal(-2.25, os.UnMarshalDouble());
            Assert.Equal("héllo", os.UnMarshalString());
            foreach (uint dwEdge in adwEdges)
            {
                Assert.Equal(dwEdge, os.PopFrontCompactUint32());
            }
            Assert.True(os.eos());
        }

        [Fact]
        public void CompactUintsTakeOneTwoFourOrFiveBytes()
        {
            var os = new COctetsStream();
            // Size grows by 1, 2, 4 and then 5 bytes, giving totals of 1, 3 (1 + 2), 7 (3 + 4) and
            // 12 (7 + 5).
            os.PushBackCompactUint32(0x7f);
            Assert.Equal(1u, os.Size());
            os.PushBackCompactUint32(0x3fff);
            Assert.Equal(3u, os.Size());
            os.PushBackCompactUint32(0x1fffffff);
            Assert.Equal(7u, os.Size());
            os.PushBackCompactUint32(0x20000000);
            Assert.Equal(12u, os.Size());
        }

        [Fact]
        public void DictionaryRoundTrips()
        {
            var oSrc = new Dictionary<int, string> { { 1, "one" }, { -2, "" }, { 300, "three hundred" } };
            var os = new COctetsStream();
            os.Marshal(oSrc);

            // The target starts with a stale entry. Equality after UnMarshal shows the entry is
            // dropped, and the empty string value survives the round trip.
            var oDst = new Dictionary<int, string> { { 9, "stale" } };
            os.UnMarshal(oDst);

            Assert.Equal(oSrc, oDst);
            Assert.True(os.eos());
        }

        [Fact]
        public void OctetsRoundTripAndALengthPastTheStreamEndIsRefusedForOctetsAndStrings()
        {
            var os = new COctetsStream();
            var oSrc = new COctets();
            oSrc.Resize(3);
            oSrc.Marshal(os);
            var oDst = new COctets();
            oDst.UnMarshal(os);
            Assert.Equal(3u, oDst.Size());

            // A length prefix of 1000 followed by a single int must throw. xUnit's
            // Assert.Throws<Exception> requires exactly Exception, not a subclass. The string case
            // does the same with a length of 5 and one byte.
            os.PushBackCompactUint32(1000);
            os.Marshal(7);
            Assert.Throws<Exception>(() => oDst.UnMarshal(os));
            os.Clear();
            os.PushBackCompactUint32(5);
            os.Marshal((byte)'a');
            Assert.Throws<Exception>(() => os.UnMarshalString());
        }

        [Fact]
        public void MarshallableObjectsRoundTripAloneAndInAList()
        {
            var os = new COctetsStream();
            os.Marshal(new CFloatVector2(1.5f, -2f));
            os.Marshal(new List<CFloatVector2> { new CFloatVector2(3f, 4f), new CFloatVector2(-5f, 6.25f) });

            var oPos = new CFloatVector2();
            oPos.UnMarshal(os);
            var oVecPos = new List<CFloatVector2>();
            os.UnMarshal(oVecPos);

            Assert.Equal(new CFloatVector2(1.5f, -2f), oPos);
            Assert.Equal(new[] { new CFloatVector2(3f, 4f), new CFloatVector2(-5f, 6.25f) }, oVecPos);
            Assert.True(os.eos());
        }

        [Fact]
        public void ListDictionaryWithStringKeysKeepsItsOrderThroughTheStream()
        {
            var oSrc = new ListDictionary<string, int>();
            // Reassigning "b" keeps its first position and only updates the value, so the order
            // read back is b, a, c with 20, 1, 3. The stale entry in oDst must not remain.
            oSrc["b"] = 2;
            oSrc["a"] = 1;
            oSrc["c"] = 3;
            oSrc["b"] = 20;
            var os = new COctetsStream();
            oSrc.Marshal(os);

            var oDst = new ListDictionary<string, int>();
            Assert.Empty(oDst.Keys);
            Assert.Empty(oDst.Values);
            oDst["stale"] = 0;
            oDst.UnMarshal(os);

            Assert.Equal(new[] { "b", "a", "c" }, oDst.Keys);
            Assert.Equal(new[] { 20, 1, 3 }, oDst.Values);
        }

        [Fact]
        public void ListDictionaryInsideAnotherRoundTrips()
        {
            var oInner = new ListDictionary<string, int>();
            oInner["arrows"] = 12;
            var oSrc = new ListDictionary<int, ListDictionary<string, int>>();
            // The inner ListDictionary is the value of key 503 and must come back with its own key
            // and value.
            oSrc[503] = oInner;
            var os = new COctetsStream();
            oSrc.Marshal(os);

            var oDst = new ListDictionary<int, ListDictionary<string, int>>();
            oDst.UnMarshal(os);

            Assert.Equal(new[] { 503 }, oDst.Keys);
            Assert.Equal(new[] { "arrows" }, oDst[503].Keys);
            Assert.Equal(new[] { 12 }, oDst[503].Values);
            Assert.True(os.eos());
        }
    }
}
