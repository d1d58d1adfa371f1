/*
 * Hashes strings with SHA-1 over their UTF-16 little-endian bytes, and renders byte arrays as
 * 0x-prefixed uppercase hex with two digits per byte.
 */
using System.Security.Cryptography;
using System.Text;

namespace Mitenia2
{
	/// <summary>
	/// Summary description for StringTools.
	/// </summary>
	public class StringTools
	{
        public static string Hash2Str(byte[] inputhash)
        {
            // A null input gives an empty string, not a bare "0x".
            if( inputhash == null) return "";
            
            // Two chars per byte plus the prefix, so a 20-byte SHA-1 hash gives 42 chars.
            char[] chars = new char[ inputhash.Length*2+2 ];
            chars[0] = '0';
            chars[1] = 'x';

            int i = 2;
            foreach( byte b in inputhash )
            {
                string one = Microsoft.VisualBasic.Conversion.Hex(b);
                // Hex drops leading zeros, so byte 10 yields "A", which is padded here to "0A".
                if(one.Length == 1)
                {
                    chars[ i ] = '0';
                    chars[ i+1 ] = one[0];
                }
                else
                {
                    chars[ i ] = one[0];
                    chars[ i+1 ] = one[1];
                }
                i += 2;
            }

            return new string( chars );
        }

        public static byte[] GetHash(string inputstr)
        {
            SHA1CryptoServiceProvider provider = new SHA1CryptoServiceProvider();

            return provider.ComputeHash( Encoding.Unicode.GetBytes( inputstr ) );
        }
	}
}
