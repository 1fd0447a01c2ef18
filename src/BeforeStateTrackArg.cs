/*
 * Pooled record of a move type with an old and a new value; New takes an instance from the
 * SmallCachedObject pool and sets all three fields.
 */
namespace OBBENOR
{
    public class BeforeStateTrackArg : SmallCachedObject<BeforeStateTrackArg>
    {
        public EMoveType MoveType { get; private set; }
        public uint OldValue { get; private set; }
        public uint NewValue { get; set; }

        public static BeforeStateTrackArg New(EMoveType movetype, uint oldValue, uint newValue)
        {
            var result = Allocate();
            result.MoveType = movetype;
            result.OldValue = oldValue;
            result.NewValue = newValue;
            return result;
        }
    }
}
