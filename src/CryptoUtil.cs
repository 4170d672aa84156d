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
        return MD5HashData(Encoding.UTF8.GetBytes(text));
    }

    /// <summary>
    /// The MD5 hash of the bytes, as 32 lower-case hex digits, as a manifest gives a file's hash.
    /// </summary>
    public static string MD5HashData(byte[] data)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(data);
            StringBuilder builder = new StringBuilder(hash.Length * 2);
            for (int i = 0; i < hash.Length; i++)
            {
                builder.Append(hash[i].ToString("x2"));
            }
            return builder.ToString();
        }
    }
}
