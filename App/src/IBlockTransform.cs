internal interface IBlockTransform
{
    int Encode(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
    int Decode(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
}
