/*
 * Runs RSA block operations through a native provider. Create is the entry point and returns null
 * when a static flag is off, when PlatformCheck reports the native layer missing, or when
 * construction throws; the last two cases also clear that flag for the rest of the process. The
 * constructor derives block sizes from the modulus bit length, opens the algorithm provider,
 * serializes the key into a header, exponent and modulus blob, and imports it. ProcessBlock
 * left-pads input into a modulus-sized buffer, runs the native encrypt call and copies out the
 * trailing bytes. Dispose releases both handles.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

internal sealed partial class NativeCipher : ICipher, IDisposable
{
    protected NativeCrypto.SafeAlgorithmHandle ContextHandle;
    protected NativeCrypto.SafeKeyHandle KeyHandle;
    protected int BlockBytes;
    private int _blockSize;
    private int _keySize;
    private byte[] _inputBuffer;
    private byte[] _outputBuffer;
    private bool _buffersAllocated;

    /// <summary>
    /// Shared by all instances; once set false it is never set true again in this class.
    /// </summary>
    private static bool _available = true;

    protected NativeCipher(bool forEncryption, RsaKeyParameters key)
    {
        if (key == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194573194));
        }
        int bitLength = key.GetModulus().GetBitLength();
        // Rounds bits up to whole bytes, so 2048 bits gives 256 and 2047 bits also gives 256.
        BlockBytes = GetByteLength(bitLength);
        // Input and output sizes swap with direction: at 2048 bits, encryption takes 255 and
        // yields 256, while decryption takes 256 and yields 255.
        SetBlockSize(GetInputBlockSize(bitLength, forEncryption));
        SetKeySize(GetOutputBlockSize(bitLength, forEncryption));
        NativeCrypto.Check(NativeCrypto.OpenAlgorithmProvider(out ContextHandle, ResourceStrings4.GetString(-194574938), 0u));
        string blobType;
        byte[] blob = GetKeyBlob(key, out blobType);
        // The blob and its type must be built before the import, and the blob length is passed
        // explicitly.
        NativeCrypto.Check(NativeCrypto.ImportKeyPair(ContextHandle, IntPtr.Zero, blobType, IntPtr.Zero, out KeyHandle, blob, blob.Length, 64u));
    }

    public static NativeCipher Create(bool forEncryption, RsaKeyParameters key)
    {
        if (!_available)
        {
            return null;
        }
        if (!PlatformCheck.IsCngAvailable())
        {
            _available = false;
            return null;
        }
        NativeCipher cipher = null;
        try
        {
            cipher = new NativeCipher(forEncryption, key);
        }
        catch
        {
            if (cipher != null)
            {
                cipher.Dispose();
            }
            // Any constructor failure turns off the native path for every later Create call.
            _available = false;
            return null;
        }
        return cipher;
    }

    public int GetBlockSize()
    {
        return _blockSize;
    }

    private void SetBlockSize(int value)
    {
        _blockSize = value;
    }

    public int GetKeySize()
    {
        return _keySize;
    }

    private void SetKeySize(int value)
    {
        _keySize = value;
    }

    private static int GetInputBlockSize(int bitLength, bool forEncryption)
    {
        if (forEncryption)
        {
            return (bitLength - 1) / 8;
        }
        return (bitLength + 7) / 8;
    }

    private static int GetOutputBlockSize(int bitLength, bool forEncryption)
    {
        if (forEncryption)
        {
            return (bitLength + 7) / 8;
        }
        return (bitLength - 1) / 8;
    }

    private static int GetByteLength(int bitLength)
    {
        return (bitLength + 7) / 8;
    }

    private void EnsureBuffers()
    {
        if (!_buffersAllocated)
        {
            // Both buffers are allocated once, sized to BlockBytes, and reused by every
            // ProcessBlock call on this instance.
            _inputBuffer = new byte[BlockBytes];
            _outputBuffer = new byte[BlockBytes];
            _buffersAllocated = true;
        }
    }

    public int ProcessBlock(byte[] input, int inputOffset, int length, byte[] output, int outputOffset, RandomNumberGenerator random)
    {
        EnsureBuffers();
        byte[] block = _inputBuffer;
        // For a 256-byte block and 200 input bytes, padding is 56. The data is copied
        // right-aligned at offset 56, after 56 leading zeros. A length over BlockBytes makes
        // padding negative, and BlockCopy rejects the negative offset.
        int padding = block.Length - length;
        if (padding > 0)
        {
            // The buffer is reused, so the leading bytes must be cleared or a longer previous
            // block's bytes would stay in front.
            Array.Clear(block, 0, padding);
        }
        Buffer.BlockCopy(input, inputOffset, block, padding, length);
        int written;
        NativeCrypto.Check(NativeCrypto.Encrypt(KeyHandle, block, block.Length, IntPtr.Zero, _outputBuffer, BlockBytes, out written, 1));
        int size = GetKeySize();
        // Copies the last size bytes of what was written. If written is 256 and size is 255, the
        // first output byte is dropped; the return value is size whatever written was.
        int offset = written - size;
        Buffer.BlockCopy(_outputBuffer, offset, output, outputOffset, size);
        return size;
    }

    protected byte[] GetKeyBlob(RsaKeyParameters key, out string blobType)
    {
        blobType = ResourceStrings4.GetString(-194574892);
        return SerializeKey(key);
    }

    protected static byte[] SerializeKey(RsaKeyParameters key)
    {
        int headerSize = Marshal.SizeOf(typeof(NativeCrypto.RsaKeyBlob));
        // Blob length is the header struct size plus the exponent bytes plus the modulus bytes.
        byte[] blob = new byte[headerSize + key.GetExponent().GetByteLength() + key.GetModulus().GetByteLength()];
        NativeCrypto.RsaKeyBlob header = default(NativeCrypto.RsaKeyBlob);
        header.Magic = 0x31415352u;
        header.BitLength = key.GetModulus().GetBitLength();
        header.PublicExponentLength = key.GetExponent().GetByteLength();
        header.ModulusLength = key.GetModulus().GetByteLength();
        // The header goes at offset 0. The exponent and then the modulus follow, each CopyTo
        // returning its byte count to advance the offset.
        WriteStruct(header, blob, 0);
        int offset = headerSize;
        offset += key.GetExponent().CopyTo(blob, offset);
        offset += key.GetModulus().CopyTo(blob, offset);
        return blob;
    }

    public void Dispose()
    {
        // Nulling each handle after disposal makes a second Dispose call do nothing.
        if (ContextHandle != null)
        {
            ContextHandle.Dispose();
            ContextHandle = null;
        }
        if (KeyHandle != null)
        {
            KeyHandle.Dispose();
            KeyHandle = null;
        }
    }
}
