using System.IO;
using System.Security.Cryptography;

public class SimpleEncryptor {
    private static readonly byte[] crypkey = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31 };
    private static readonly byte[] crypvec = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };

    private RijndaelManaged Create() {
        RijndaelManaged rijndaelManaged = new RijndaelManaged();
        rijndaelManaged.IV = crypvec;
        rijndaelManaged.Key = crypkey;
        rijndaelManaged.BlockSize = 128;
        rijndaelManaged.Mode = CipherMode.CBC;
        return rijndaelManaged;
    }

    /// <summary>
    /// Output is padded up to whole 16-byte blocks: 20 bytes in gives 32 out, and 16 gives 32.
    /// </summary>
    public byte[] Encrypt(byte[] buffer) {
        ICryptoTransform transform = Create().CreateEncryptor(crypkey, crypvec);

        return this.Transform(buffer, transform);
    }

    public byte[] Decrypt(byte[] buffer) {
        ICryptoTransform transform = Create().CreateDecryptor(crypkey, crypvec);

        return this.Transform(buffer, transform);
    }

    protected byte[] Transform(byte[] buffer, ICryptoTransform transform) {
        MemoryStream memoryStream = new MemoryStream();

        // Disposing the CryptoStream writes the final padded block, so ToArray must come after.
        // ToArray still works on the closed MemoryStream.
        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
            cryptoStream.Write(buffer, 0, buffer.Length);

        return memoryStream.ToArray();
    }
}
