/*
 * Declares LZ4 block encode, high-compression encode and decode over caller-supplied arrays, each
 * bounded by an offset and length pair, returning an int.
 */
namespace LZ4
{
	internal interface ILZ4Service
	{
		int Encode(byte[] input, int inputOffset, int inputLength,
			byte[] output, int outputOffset, int outputLength);

		int EncodeHC(byte[] input, int inputOffset, int inputLength,
			byte[] output, int outputOffset, int outputLength);

		int Decode(byte[] input, int inputOffset, int inputLength,
			byte[] output, int outputOffset, int outputLength, bool knownOutputLength);
	}
}
