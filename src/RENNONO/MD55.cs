/*
 * Computes an MD5 hash of a string and returns it as lowercase hex with no separators.
 */
using System;
using System.Security.Cryptography;
using System.Text;
namespace RENNONO 
{

    public class MD55
    {

        /// <summary>
        /// 小写MD5加密
        /// </summary>
        public string MD5(string toCryString)
        {
            MD5CryptoServiceProvider m = new MD5CryptoServiceProvider();
            // Encoding.Default differs by platform, so non-ASCII input can hash differently;
            // BitConverter gives dash-separated uppercase pairs such as "AB-CD".
            string cryString = BitConverter.ToString(m.ComputeHash(Encoding.Default.GetBytes(toCryString)));
            m.Dispose();
            // Removing the dashes and lowercasing leaves 32 hex characters for the 16-byte digest.
            return cryString.Replace("-", "").ToLower();

        }

    }
}
