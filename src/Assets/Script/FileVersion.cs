/*
 * Keeps the localization file (id 0) and the database file (id 1) on disk and compares them with
 * the server. ReadLocalFile downloads a file that is missing or unreadable, and LocalVersion
 * hashes a local file with MD5. CheckAndRewrite reads the server's verdict from the shared
 * ResponseRequestClass.request and queues the id on StationManager.filesToReload. The static
 * downloadUrls map is filled by DownloadUrl before any request is sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using SimpleJSON;

public class FileVersion : MonoBehaviour {
    public delegate void CheckFiles();
    public static FileVersion instance;
    public static CheckFiles onFilesChecked;
    private static readonly string POST_LOC_LOAD = StationManager.URL + "/api/download/localization";
    private static readonly string POST_DB_LOAD = StationManager.URL + "/api/download/database";
    static Dictionary<int, string> downloadUrls = new Dictionary<int, string>();

    public void Awake()
    {
        instance = this;
    }

    // Проверка локальной и серверной версии = Чтение локальных и серверных файлов
    //После, мы сравниваем полученные файлы файл и записываем в лист string 'filesToReload' = дается инструкция StationManager 
    //делать запрос на скачивание файла.
    //При первом запуске проверка файлов необходима для их создания

    public IEnumerator ReadLocalFile(string url, string filePath, int fileId)
    {
        DownloadUrl(fileId);

        while (downloadUrls[fileId] == null)
        {
            yield return null;
        }

        // TryParce turns any read error into false, so an unreadable file is treated like a
        // missing one and replaced by a fresh download at the same path.
        if (!File.Exists(filePath) || !TryParce(filePath))
        {
            var request = new TokenFromJson()
            {
                token = "token",
                name = String.Empty
            };

            var json = JsonUtility.ToJson(request);
            yield return StartCoroutine(ResponseRequestClass.SendResponce(downloadUrls[fileId], json));

            Debug.Log("Reading request...");

            // The response body comes from the static ResponseRequestClass.request; when it is
            // null, the file is left unwritten.
            if (ResponseRequestClass.request != null)
            {
                Debug.Log("Write request...");
                using (StreamWriter sw = new StreamWriter(filePath, false, Encoding.UTF8))
                {
                    // The trailing line break that WriteLine adds does not change the hash,
                    // because LocalVersion joins lines without separators.
                    sw.WriteLine(ResponseRequestClass.request);
                }
                yield return null;
            }
            else
            {
                Debug.Log("ERROR");
            }
        }
        else
        {
            Debug.Log("Local file is exist");
        }
    }

    public bool TryParce(string filePath)
    {
        try
        {
            LocalVersion(filePath);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns the MD5 as 32 lowercase hex characters. Line breaks are dropped before hashing, so
    /// files that differ only in line endings hash alike.
    /// </summary>
    public static string LocalVersion(string filePath)
    {
        string jsonText = string.Empty;
        string hash = string.Empty;

        using (StreamReader reader = File.OpenText(filePath))
        {
            while (!reader.EndOfStream)
            {
                jsonText += reader.ReadLine();
            }
        }

        using (MD5 md5Hash = MD5.Create())
        {
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(jsonText));
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }
            hash = sBuilder.ToString();
        }
        return hash;
    }

    public static string Parser(string filePath, string jsonText)
	{
        var jsonContent = JSON.Parse(jsonText);
        string fileName = Path.GetFileNameWithoutExtension(filePath);
        // The key is the file name without its extension: a path ending in database.json reads the
        // "database" entry.
        return jsonContent[fileName];
	}

    public static IEnumerator CheckAndRewrite(string filePath, int fileId)
    {
        string fromServer = Parser(filePath, ResponseRequestClass.request);

        // Only the exact string "false" queues the file for reloading; any other answer keeps the
        // local file.
        if (fromServer == "false")
        {
            StationManager.instance.filesToReload.Add(fileId);
        }
        else
        {
            Debug.Log("Local and Server File's Versions are equal");
            yield return null;
        }
    }

    static void DownloadUrl(int fileId)
    {
        // Only ids 0 and 1 get an entry; other ids leave the map unchanged, so ReadLocalFile needs
        // 0 or 1.
        if (downloadUrls.Count < 2)
        {
            switch (fileId)
            {
                case 0: downloadUrls.Add(fileId, POST_LOC_LOAD); break;
                case 1: downloadUrls.Add(fileId, POST_DB_LOAD); break;
            }
        }
    }
}
