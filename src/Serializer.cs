/*
 * Converts GameState to JSON and back, storing it in obscured player prefs under a caller's key,
 * as an LZMA-compressed Base64 export string, or in the browser's localStorage through injected
 * JavaScript. Every load path ends in GameStateFromJSON. All methods share the static fields below
 * as scratch, so each call overwrites what the previous one left.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class Serializer
{
    /// <summary>
    /// g ends up holding the state from the latest load or deserialize, or null after a failed one.
    /// </summary>
    private static string serialized;
    private static ObscuredString obscuredString;
    private static string encrypted;
    private static string base64;
    private static byte[] asciiBytes;
    private static byte[] compressedBytes;
    private static string base64encoded;
    private static byte[] decompressedBytes;
    private static GameState g;
    private static string storageWrite;
    private static string decryptedGameString;


    /// <summary>
    /// ObscuredPrefs does the encryption here, so the plain JSON is passed in; Save commits the
    /// prefs now.
    /// </summary>
    public static void Save(string key, GameState g)
    {
        serialized = JSONSerializedGame(g);
        ObscuredPrefs.SetString(key, serialized);
        ObscuredPrefs.Save();
    }

    public static void Test()
    {
        serialized = JSONSerializedGame(g);

        obscuredString = serialized;

        encrypted = obscuredString.GetEncrypted();
        base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(encrypted));
        asciiBytes = Convert.FromBase64String(base64);
        Debug.Log("byte len " + asciiBytes.Length);

        encrypted = Encoding.UTF8.GetString(asciiBytes);
        Debug.Log("encrypted len " + asciiBytes.Length);

        obscuredString = string.Empty;
        obscuredString.SetEncrypted(encrypted);

        Debug.Log("json " + obscuredString);

        g = GameStateFromJSON(obscuredString);
    }

    public static GameState Load(string key)
    {
        decryptedGameString = null;

        if (ObscuredPrefs.HasKey(key))
        {
            decryptedGameString = ObscuredPrefs.GetString(key, null);
        }

        // A missing key and a stored empty string both return null, so callers must handle a null
        // GameState.
        if (string.IsNullOrEmpty(decryptedGameString))
        {
            Debug.Log("no save game found in player prefs");
            return null;
        }

        g = GameStateFromJSON(decryptedGameString);
        return g;
    }
    public static string JSONSerializedGame(GameState g)
    {
        return JsonConvert.SerializeObject(g);
    }

    /// <summary>
    /// Decodes the Base64 back to the encrypted text and loads it with SetEncrypted so it is not
    /// encrypted twice; the implicit conversion on return yields the decrypted string.
    /// </summary>
    public static string StringFromBase64Encrypted(string str)
    {
        encrypted = Encoding.UTF8.GetString(Convert.FromBase64String(str));
        obscuredString = string.Empty;
        obscuredString.SetEncrypted(encrypted);
        return obscuredString;
    }


    /// <summary>
    /// The steps run JSON, encryption, bytes, LZMA compression, then Base64;
    /// GameStateFromExportString undoes them in reverse order.
    /// </summary>
    public static string ExportGameString(GameState g)
    {
        obscuredString = JSONSerializedGame(g);
        encrypted = obscuredString.GetEncrypted();
        asciiBytes = Encoding.ASCII.GetBytes(encrypted);
        compressedBytes = LZMAtools.CompressByteArrayToLZMAByteArray(asciiBytes);
        base64encoded = Convert.ToBase64String(compressedBytes);

        return base64encoded;
    }

    public static GameState GameStateFromExportString(string save)
    {
        compressedBytes = Convert.FromBase64String(save);
        decompressedBytes = LZMAtools.DecompressLZMAByteArrayToByteArray(compressedBytes);

        encrypted = Encoding.UTF8.GetString(decompressedBytes);
        obscuredString = string.Empty;
        obscuredString.SetEncrypted(encrypted);
        return GameStateFromJSON(obscuredString);
    }

    /// <summary>
    /// Reads the same shape as StringFromBase64Encrypted: Base64 around encrypted text, with no
    /// compression step.
    /// </summary>
    public static GameState GameStateFromLocalStorageString(string encodeEncrypted)
    {
        asciiBytes = Convert.FromBase64String(encodeEncrypted);
        encrypted = Encoding.UTF8.GetString(asciiBytes);
        obscuredString = string.Empty;
        obscuredString.SetEncrypted(encrypted);
        g = GameStateFromJSON(obscuredString);
        return g;
    }

    public static GameState GameStateFromJSON(string json)
    {
        g = null;
        try
        {
            g = JsonConvert.DeserializeObject<GameState>(json);
            // Each creature's g is pointed at the new state; a null Creatures list throws here and
            // the catch returns null.
            foreach (var creature in g.Creatures)
                creature.g = g;
        }
        catch (Exception e)
        {
            g = null;
            Debug.LogError("Exception in deserializing game state : " + e.Message);
            Debug.Log("gamestate json: " + json);
        }
        return g;
    }

    public static void SetLocalStorageSaveGame(string value)
    {
        try
        {
            // Builds a statement like localStorage.setItem("SDEvo_savegame", "abc"); and runs it
            // in the page; failures are logged and sent as an analytics event instead of thrown.
            storageWrite = "localStorage.setItem(\"" + "SDEvo_savegame" + "\", \"" + EscapeJsString(value) + "\");";
            Application.ExternalEval(storageWrite);
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to set localStorage game save : " + e.Message);
            var eventName = "LOCAL STORAGE WRITE ERROR";
            var d = new Dictionary<string, object>();
            d.Add("error", e.Message);
            AnalyticsHelper.LogEvent(eventName, d);
        }
    }

    private static string EscapeJsString(string value)
    {
        if (string.IsNullOrEmpty(value))
            return value;
        // Backslashes are doubled first so those added by later replacements stay single; for
        // example a"b becomes a\"b, so the quote cannot end the JS literal.
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "\\'").Replace("\n", "\\n").Replace("\r", "\\r");
    }
}
