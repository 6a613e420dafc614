/*
 * Builds URL-encoded strings: EncryptAndEncode first XORs each character of the content with the
 * static key and then URL-encodes the result, while Encode only URL-encodes.
 */
using System.Linq;
using System.Text;
using System.Web;

namespace Dravavik.Common.Helpers
{
    public class CommonHelper
    {
        static string key = "<scramble-key>";
        private static string Encrypt(string data)
        {
            return Scramble(key, data);
        }
        private static string Scramble(string key, string name)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                // The key index wraps by modulo, so a 3-character key on a 5-character input uses
                // key positions 0, 1, 2, 0, 1, and repeating the same XOR restores the text.
                result.Append((char)(name[i] ^ key[i % key.Length]));
            }
            return result.ToString();
        }
        public static string EncryptAndEncode(string content)
        {
            return HttpUtility.UrlEncode(Encrypt(content));
        }
        public static string Encode(string content)
        {
            return HttpUtility.UrlEncode(content);
        }


    }
}
