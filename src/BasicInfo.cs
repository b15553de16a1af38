/*
 * Turns a string into Base64 text through TripleDES, turns such text back, and declares two plain
 * settings classes. EncDec derives its 16-byte key once, in its constructor, from an MD5 hash of
 * its constant, so every instance uses the same key. Text encrypted by one instance therefore
 * decrypts with any other. GeneralConfig and ScreenSizeConfig only hold values and run no logic.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace LJ_Sec
{
    public class EncDec
    {
        //Used this for encrypting the password so that it isn't
        //plaintext in the config
        private const string password = "PLACEHOLDER_KEY";
        //byte hash for password key
        private System.Security.Cryptography.MD5CryptoServiceProvider hashmd5;
        /// <summary>
        /// Set once by the constructor and read by both Encrypt and Decrypt; MD5 yields 16 bytes,
        /// which TripleDES accepts as a two-part key.
        /// </summary>
        private byte[] pwdhash;
        /// <summary>
        /// Working buffer shared by Encrypt and Decrypt, so one instance should not run both at the
        /// same time on different threads.
        /// </summary>
        private byte[] buff;

        public EncDec()
        {
            //fill in the hash for the password to be used for TripleDES
            hashmd5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            pwdhash = hashmd5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(password));
            hashmd5 = null;
        }

        public string Encrypt(string decryptedstring)
        {
            System.Security.Cryptography.TripleDESCryptoServiceProvider des =
                new System.Security.Cryptography.TripleDESCryptoServiceProvider();
            // Uses the same key and mode as Decrypt; changing either here alone makes stored
            // values unreadable.
            des.Key = pwdhash;
            // With the default PKCS7 padding, a 5-byte UTF-8 input fills one 8-byte block, giving
            // 12 Base64 characters, while an 8-byte input gains a full padding block, giving 16
            // bytes and 24 characters.
            des.Mode = System.Security.Cryptography.CipherMode.ECB;
            //convert the string to a byte stream as it requires
            buff = Encoding.UTF8.GetBytes(decryptedstring);
            //now encrypt the string and convert back to a string
            //FromBase64 or ToBase64 must be called depending on whether going to or from the encrypted state.
            return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(
                buff, 0, buff.Length));
        }
        /// <summary>
        /// Expects output of Encrypt; text that is not Base64 throws FormatException, and bytes
        /// from another key or cut short fail when the padding is removed.
        /// </summary>
        public string Decrypt(string encryptedstring)
        {
            System.Security.Cryptography.TripleDESCryptoServiceProvider des =
                new System.Security.Cryptography.TripleDESCryptoServiceProvider();
            des.Key = pwdhash;
            des.Mode = System.Security.Cryptography.CipherMode.ECB;
            //convert the string to a byte stream as it requires
            buff = Convert.FromBase64String(encryptedstring);
            //now decrypt the string and convert back to a string
            return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(
                buff, 0, buff.Length));
        }
    }

    /// <summary>
    /// Public fields with no logic, marked serializable so the settings can be written and read
    /// back whole.
    /// </summary>
    [Serializable]
    public class GeneralConfig
    {
        //stores the login name for the Journal
        public string LJUserName;
        //stores the password for the Journal encrypted
        public string LJPassword;
        //stores the url being used to login to LJ
        public string LJLoginURL;
        //stores whether the password is being remembered
        public bool RememberPassword;
        public bool Autologin;
        //Proxy Server if any being used
        public bool Proxy;
        public string ProxyURL;
        public string ProxyPort;
        public bool ProxyUseLogin;
        public string ProxyUserName;
        public string ProxyPassword;
        public string ConfigurationFileName;
        //Storage for where to keep Jornal while working on it
        public string JournalFileName;
        //stores the community that your currently posting to
        public string LJCommunity;
        // the following are storage for the repost by email function
        public string RepostLogin;
        public string RepostPassword;
        public string RepostURL;
        public string RepostCommunity;
        public bool RefreshOnLogin;
        public long VersionNumber;
        public bool JournalFollowsLogin;
    }

    /// <summary>
    /// Holds the last width and height of each window in plain ints, with no range checks.
    /// </summary>
    [Serializable]
    public class ScreenSizeConfig
    {
        //stores the most recently used Journal Screen Height
        public int SecHeight;
        //stores the most recently used Journal Screen Width
        public int SecWidth;
        //stores the Journal preview screen height
        public int PreviewHeight;
        //stores the Journal preview scrren width
        public int PreviewWidth;
        //stores the Journal Find screen height
        public int FindHeight;
        //stores the Journal Find screen width
        public int FindWidth;
    }

}
