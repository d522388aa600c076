/*
 * Holds the SSH details of a gateway host, with its password derived from a per-gateway key and a
 * shared base key.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using gviewer;

namespace TormeLor
{
    class BSGateway
    {
        public int id;
        public string host;
        public string port;
        public string user;
        public string password;

        public BSGateway(int id, string host, string port, string key) {
            this.id = id;
            this.port = port;
            this.host = host;
            this.user = Program.GATEWAY_USER;            
            string s = key + ":" + Program.GATEWAY_BASE_KEY;
            byte[] keyArray = UTF8Encoding.UTF8.GetBytes(s);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // The password is the lowercase hex MD5 of key + ":" + base key, 32 characters once
            // the dashes are removed.
            string result = BitConverter.ToString(md5.ComputeHash(keyArray)).ToLower().Replace("-", "");
            this.password = result;
        }
    }
}
