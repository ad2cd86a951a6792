/*
 * Produces a per-device login token: an MD5 hex digest of the device identifier joined with the
 * stored player name. The digest is cached in a static field and saved in PlayerPrefs under
 * "token". A second overload hashes any given string the same way. Name helpers read the name from
 * PlayerPrefs and write it to a Config.ini file.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using System.IO;

public class Tokenizer {
    /// <summary>
    /// An empty value means no token has been computed yet; ClearToken returns it to that state.
    /// </summary>
    static string hash = string.Empty;
    public static string GetMd5Hash()
    {
        if (hash.Equals(string.Empty))
        {
            // A hash is computed only when no token is saved and a player name exists. A saved
            // token is always preferred, so a later change of name does not change it.
            if (!PlayerPrefs.HasKey("token") && GetToken() != null)
            {
                using (MD5 md5Hash = MD5.Create())
                {
                    byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(GetToken()));
                    StringBuilder sBuilder = new StringBuilder();

                    for (int i = 0; i < data.Length; i++)
                    {
                        // Each byte becomes two lowercase hex digits, so the 16-byte MD5 digest
                        // gives 32 characters.
                        sBuilder.Append(data[i].ToString("x2"));
                    }
                    hash = sBuilder.ToString();
                    PlayerPrefs.SetString("token", hash);
                }
            }
            else
            {
                // With neither a saved token nor a name, this reads an empty string, and the next
                // call tries again.
                hash = PlayerPrefs.GetString("token");
            }
        }
        return hash;
    }

    public static string GetMd5Hash(string data_for_crypt)
    {
        using (MD5 md5Hash = MD5.Create())
        {
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(data_for_crypt));
            StringBuilder sBuilder = new StringBuilder();

            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }
    }

    public static string GetName()
    {
        if (!PlayerPrefs.HasKey("player_name"))
        {
            return null;
        }

        return PlayerPrefs.GetString("player_name");
    }

    public static void SetName(string name)
    {
        // Writes the name to a file under SavePath; GetName reads the name from PlayerPrefs
        // instead, not from this file.
        string path = StationManager.SavePath + "/Config.ini";
        using (StreamWriter sw = File.CreateText(path))
        {
            sw.WriteLine(name);
            sw.Close();
        }
    }

    static string GetToken()
    {
        if (!PlayerPrefs.HasKey("player_name"))
        {
            return null;
        }
        string token = string.Empty;

        // The token is the device identifier followed directly by the player name, with no
        // separator.
        token += SystemInfo.deviceUniqueIdentifier + GetName();

        return token;
    }

    public static void ClearToken()
    {
        hash = string.Empty;
    }

}

public class TokenFromJson
{
    public string token;
    public string name;
}
