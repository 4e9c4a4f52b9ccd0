/*
 * Packs a GameFile into a JSON envelope for cloud storage and unpacks it again. Decode checks the
 * envelope's schema, account and SHA-256 checksum and requires the payload to hold each listed
 * array. Both directions drop the round logs. Encode clears the recovery profile id, and Decode
 * gives the loaded file a new one. Summary builds a one-line progress text for display.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class BasicCloudSaveData
{
    [Serializable]
    public class Envelope
    {
        public int schema = 1;
        public string account;
        public string savedUtc;
        public string gameVersion;
        public string payload;
        public string checksum;
    }

    /// <summary>
    /// Returns the Base64 SHA-256 of the UTF-8 text; Decode compares it with the stored checksum to
    /// catch payload text that changed.
    /// </summary>
    public static string Hash(string value)
    {
        using (var sha = SHA256.Create())
        {
            return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(value)));
        }
    }

    public static string Encode(GameFile file, string account)
    {
        if (file == null || string.IsNullOrEmpty(account)) throw new InvalidOperationException("Missing save or account");
        // The JSON round trip yields a separate copy, so clearing fields below leaves the caller's
        // file unchanged.
        var copy = JsonUtility.FromJson<GameFile>(JsonUtility.ToJson(file));
        copy.recoveryProfileId = null;
        copy.logDataList = new List<GameRoundLogData>();
        string payload = JsonUtility.ToJson(copy);
        return JsonUtility.ToJson(new Envelope
        {
            account = account,
            savedUtc = DateTime.UtcNow.ToString("o"),
            gameVersion = Application.version,
            payload = payload,
            checksum = Hash(payload)
        });
    }

    public static GameFile Decode(byte[] bytes, string account)
    {
        // Accepts sizes from 1 byte up to 10 MiB (10,485,760 bytes).
        if (bytes == null || bytes.Length == 0 || bytes.Length > 10 * 1024 * 1024) throw new InvalidOperationException("Invalid cloud save size");
        var envelope = JsonUtility.FromJson<Envelope>(Encoding.UTF8.GetString(bytes));
        if (envelope == null || envelope.schema != 1 || string.IsNullOrEmpty(account) || envelope.account != account ||
            string.IsNullOrEmpty(envelope.payload) || envelope.checksum != Hash(envelope.payload))
        {
            throw new InvalidOperationException("Unsupported or damaged cloud save");
        }
        var root = JObject.Parse(envelope.payload);
        // JsonUtility does not report fields that are absent from the text, so each required list
        // is first checked to be a JSON array on the parsed tree. A payload that isn't valid JSON
        // throws from JObject.Parse instead.
        foreach (var key in new[] { "upgradeDataList", "unlockedLevelList", "unlockedWeaponList", "unlockedRelicList",
                                    "unlockedBaseList", "relicLevelDataList", "unlockedLevelDifficultyDataList",
                                    "banRelicList" })
        {
            if (!(root[key] is JArray)) throw new InvalidOperationException("Incomplete cloud save");
        }
        var file = JsonUtility.FromJson<GameFile>(envelope.payload);
        if (file == null || file.reachLevel < 0 || file.commanderLevel < 0) throw new InvalidOperationException("Invalid cloud progress");
        // Each decoded file gets a fresh id of 32 hex digits (format N, without hyphens).
        file.recoveryProfileId = Guid.NewGuid().ToString("N");
        file.logDataList = new List<GameRoundLogData>();
        return file;
    }

    public static string Summary(GameFile file)
    {
        // Chinese labels are used when there is no LocalizationManager or its language is zh or
        // zhTW. A null list counts as 0, giving text such as "Progress 12 | Commander 3 | Weapons
        // 5 | Relics 8".
        bool zh = !LocalizationManager.Instance || LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
        return (zh ? "进度 " : "Progress ") + file.reachLevel + (zh ? " · 指挥官 " : " | Commander ") + file.commanderLevel +
               (zh ? " · 武器 " : " | Weapons ") + (file.unlockedWeaponList?.Count ?? 0) + (zh ? " · 遗物 " : " | Relics ") + (file.unlockedRelicList?.Count ?? 0);
    }
}
