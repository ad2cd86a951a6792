/*
 * Builds MD5 version strings for the localization file (key 0) and the database file (key 1) from
 * their paths; other keys are ignored.
 */
using System;
using System.Collections.Generic;

public class Version
{
    public string loc;
    public string db;

    public Version(Dictionary<int, string> filesVersions)
    {
        foreach (var key in filesVersions.Keys)
        {
            switch (key)
            {
                case 0: loc = FileVersion.LocalVersion(filesVersions[key]); break;
                case 1: db = FileVersion.LocalVersion(filesVersions[key]); break;
            }
        }
    }
}
