using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Hashes for checking data.
/// </summary>
public static class CryptoUtil
{
    /// <summary>
    /// The MD5 hash of the text's UTF-8 bytes, as 32 lower-case hex digits.
    /// </summary>
    public static string MD5HashTextData(string text)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
            StringBuilder builder = new StringBuilder(hash.Length * 2);
            for (int i = 0; i < hash.Length; i++)
            {
                builder.Append(hash[i].ToString("x2"));
            }
            return builder.ToString();
        }
    }
}
