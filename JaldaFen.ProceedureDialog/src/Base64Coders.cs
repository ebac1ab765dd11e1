using System;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Encodes bytes as Base64 characters (standard alphabet); used for the saved passwords.
    /// </summary>
    public class Base64Encoder
    {
        private byte[] source;

        public Base64Encoder(byte[] input)
        {
            source = input;
        }

        /// <summary>
        /// The Base64 characters of the input.
        /// </summary>
        public char[] GetEncoded()
        {
            return Convert.ToBase64String(source).ToCharArray();
        }
    }

    /// <summary>
    /// Decodes the Base64 characters written by Base64Encoder.
    /// </summary>
    public class Base64Decoder
    {
        private char[] source;

        public Base64Decoder(char[] input)
        {
            source = input;
        }

        /// <summary>
        /// The bytes the input encodes.
        /// </summary>
        public byte[] GetDecoded()
        {
            return Convert.FromBase64CharArray(source, 0, source.Length);
        }
    }
}
