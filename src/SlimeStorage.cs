/*
 * Reads and writes slime files, each laid out as an 8-byte code, a 3-byte version, then a
 * BinaryFormatter-serialised SlimeData. Names resolve to the persistent data folder first and to
 * streaming assets otherwise. Loading checks the code and the version range, and deserialises
 * through a binder limited to listed types. It then upgrades older data: pre-2.0 data gets a new
 * UUID written back to disk, and pre-2.3 data gets a deco name. For sharing, a file's bytes are
 * deflated and URI-safe Base64 encoded, and the reverse path decodes them and applies the slime
 * with MissingSlimeElementException enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

using Ionic.Zlib;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

public class SlimeStorage
{
    public const string AUDIO_PATH = "Audio/";
    public const string MATERIAL_HIGH_PATH = "Materials/";
    public const string MATERIAL_LOW_PATH = "Materials-Low/";
    public const string MESH_PATH = "Meshes/";
    public const string TEXTURE_PATH = "Textures/";
    public const string TEXTURE_LOW_PATH = "Textures-Low/";
    public const string SLIME_PATH = "Slimes/";
    public const string ICON_PATH = "Icons/";
    public const string USER_TEXTURE = "__user";
    public const string USER_SLIME_PREFIX = "__user_";
    /// <summary>
    /// The material folder is chosen from the render quality each time this is read.
    /// </summary>
    public static string MATERIAL_PATH => (Slimer.renderQuality == RenderQuality.High ? MATERIAL_HIGH_PATH : MATERIAL_LOW_PATH);

    // Current file version (see version coding below)
    public static byte[] currentVersion = new byte[] { 2, 4, 0 };
    /// <summary>
    /// These bytes are written first in every file and compared byte for byte on load.
    /// </summary>
    static byte[] slimeFileCode = new byte[] { 9, 8, 0, 1, 6, 7, 0, 2 };

    /*
    Version coding: If any of the DecoData fields or SlimeData fields changed, the version must increase.
    Otherwise nothing needs to be changed.
    */

    public static long VerToNum(byte[] v)
    {
        return VerToNum(v[0], v[1], v[2]);
    }

    public static long VerToNum(byte v0, byte v1=0, byte v2=0)
    {
        // Packs the three bytes into one number for ordering comparisons; 2.4.0 becomes 2 × 65536
        // + 4 × 256 = 132096.
        return v0 * 256 * 256 + v1 * 256 + v2;
    }

    public static byte[] NumToVer(long ver)
    {
        byte[] v = new byte[3];
        // This inverts VerToNum; only the lowest 24 bits survive, because three bytes are
        // extracted.
        v[2] = (byte)(ver % 256);
        ver /= 256;
        v[1] = (byte)(ver % 256);
        ver /= 256;
        v[0] = (byte)(ver % 256);

        return v;
    }

    public static string VerToStr(byte[] v, char seperator='.')
    {
        string sep = seperator.ToString();
        // With '-' as separator, currentVersion becomes "2-4-0", the form used inside user file
        // names.
        return v[0] + sep + v[1] + sep + v[2];
    }

    public static byte[] StrToVer(string ver, char seperator='.')
    {
        try
        {
            byte[] v = new byte[3];
            // Missing parts stay zero, so "2.4" parses to 2.4.0. A fourth part, a non-number or a
            // value over 255 throws, and the catch turns it into an ArgumentException.
            int n = 0;
            foreach (var s in ver.Split(seperator))
            {
                v[n] = byte.Parse(s);
                n++;
            }
            return v;
        }
        catch
        {
            throw new ArgumentException("Unable to parse version string: " + ver);
        }
    }

    public static string SolveSlimeFilename(string fname)
    {
        string pfname = GetPersistentFname(fname);
        // A persistent copy, such as a user slime or an upgraded file, takes precedence over the
        // bundled asset.
        if (File.Exists(pfname)) return pfname;
        return GetAssetFname(fname);
    }

    public static string GetSortableFilename(
        string prefix,
        string suffix = ""
    )
    {
        // Counting seconds down to a fixed future UTC instant gives newer names smaller numbers.
        // An ascending string sort therefore lists newer files first, as long as the digit count
        // is unchanged.
        DateTime beforeDateTime = new DateTime(2100, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        long seconds = (long)(beforeDateTime - DateTime.UtcNow).TotalSeconds;
        string str = prefix + seconds;
        if (suffix != string.Empty)
        {
            str += suffix;
        }

        return str;
    }

    public static string CreateUserFname(
        string uuid,
        bool isLocal,
        bool isQuest,
        string label,
        string canisterID,
        string namePrefix = ""
    )
    {
        // Slash-free Base64 lets the label sit inside a file name. The result looks like
        // __user_<prefix><seconds>$<v-v-v>$uuid$local$quest$canister@label.
        label = GameUtils.Base64NoSlashEncode(label);
        string versions = string.Join("$", new string[] {
            VerToStr(currentVersion, '-'),
            uuid,
            isLocal ? "1" : "0",
            isQuest ? "1" : "0",
            canisterID
        });
        return GetSortableFilename(
            USER_SLIME_PREFIX + namePrefix,
            "$" + versions + "@" + label
        );
    }

    public static string DecodeSlimeLabel(string encodedLabel)
    {
        try
        {
            // Labels containing '/' are read with GameUtils.Base64Decode and others with the
            // no-slash variant; a FormatException logs a warning and yields an empty string.
            if (encodedLabel.Contains("/"))
            {
                return GameUtils.Base64Decode(encodedLabel);
            }
            else
            {
                return GameUtils.Base64NoSlashDecode(encodedLabel);
            }
        }
        catch (FormatException)
        {
            Debug.LogWarning("Invalid label format: " + encodedLabel);
        }
        return string.Empty;
    }

    public static string GetPersistentFname(string fname)
    {
        return Path.Combine(Application.persistentDataPath, SLIME_PATH + fname + ".slm");
    }

    public static string GetAssetFname(string fname)
    {
        return Path.Combine(Application.streamingAssetsPath, SLIME_PATH + fname + ".slm");
    }

    public static string GetAssetIconFname(string fname)
    {
        return Path.Combine(Application.streamingAssetsPath, ICON_PATH + fname + ".jpg");
    }

    public static string GetPersistentIconFname(string fname)
    {
        return Path.Combine(Application.persistentDataPath, ICON_PATH + fname + ".jpg");
    }

    public static string GetPersistentFilePath()
    {
        return Path.Combine(Application.persistentDataPath, SLIME_PATH);
    }

    public static string GetPersistentIconPath()
    {
        return Path.Combine(Application.persistentDataPath, ICON_PATH);
    }

    static void SaveSlimeData(string fname, SlimeData slimeData)
    {
        // An empty name is logged and nothing is written.
        if (fname == string.Empty)
        {
            Debug.LogError("Missing file name");
            return;
        }

        var file = File.Create(fname);

        //Save the file code
        file.Write(slimeFileCode, 0, slimeFileCode.Length);

        //Save the version
        file.Write(slimeData.version, 0, currentVersion.Length);

        var bf = new BinaryFormatter();

        //Save the cutout data
        bf.Serialize(file, slimeData);
        // The size is read only after closing, and it is reported in whole kilobytes through
        // integer division.
        file.Close();

        FileInfo fi = new FileInfo(fname);
        Debug.Log("Cutout '" + fname + "' saved (size=" + fi.Length / 1024 + " KB)");
    }

    public static void Save(string fname, Slimer slimer)
    {
        SaveSlimeData(fname, new SlimeData(slimer));
    }

    static byte[] GetDataVersion(Stream data, byte[] code)
    {
        byte[] version = new byte[currentVersion.Length];

        try
        {
            //Read the file code
            byte[] datacode = new byte[code.Length];
            // This leaves the stream positioned just past the version, where deserialisation
            // starts. A header mismatch raises an IOException, and any exception is logged and
            // rethrown.
            data.Read(datacode, 0, datacode.Length);

            bool codeMatch = true;
            for (int i = 0; i < code.Length; ++i)
            {
                if (datacode[i] != code[i])
                {
                    codeMatch = false;
                    break;
                }
            }

            if (!codeMatch)
            {
                throw new IOException("Illegal CutoutStorage file header");
            }

            //Read the version
            data.Read(version, 0, version.Length);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            throw;
        }

        return version;
    }

    public static SlimeData GetSlimeData(string fname)
    {
        string pfname = SolveSlimeFilename(fname);
        Debug.Log("Loading slime data from: " + pfname);
        var ws = GameUtils.ReadFromFile(pfname);
        // The unresolved name is passed on because the upgrade steps rebuild the persistent path
        // from it and copy it into the deco name.
        return CreateSlimeDataFromBytes(ws.bytes, fname);
    }

    private static SlimeData CreateSlimeDataFromBytes(byte[] bytes, string fname)
    {
        SlimeData slimeData = null;
        // Only the types a slime file holds are read, so a file or a shared string builds no other type.
        var bf = new BinaryFormatter { Binder = new SlimeDataBinder() };
        Stream data = new MemoryStream(bytes);

        if (data == null)
        {
            return null;
        }

        try
        {
            byte[] version = GetDataVersion(data, slimeFileCode);

            long vver = VerToNum(version);

            // Only versions from 1.0.0 up to currentVersion are accepted; newer files fail with a
            // SerializationException.
            if (vver < VerToNum(1, 0, 0) || vver > VerToNum(currentVersion))
            {
                throw new SerializationException("Unsupported file version: " + VerToStr(version));
            }

            // Order is important to allow updates, starting from oldest version:
            if (vver <= VerToNum(currentVersion))
            {
                slimeData = (SlimeData)bf.Deserialize(data);
            }

            if (vver < VerToNum(2, 0, 0))
            {
                string localFname = GetPersistentFname(fname);
                // Only a persistent copy is rewritten; bundled assets keep an empty UUID. Saving
                // the new UUID back means the next load skips this step.
                if (slimeData.slimeUUID == string.Empty && File.Exists(localFname))
                {
                    if (fname == string.Empty)
                    {
                        throw new SerializationException("Can't load legacy slime with no file name: " + VerToStr(version));
                    }
                    Debug.Log("Updating slime with new UUID: " + fname);
                    slimeData.slimeUUID = Slimer.CreateSlimeUUID();
                    SaveSlimeData(localFname, slimeData);
                }
            }

            // For older data, the first deco element takes the name the slime was loaded under,
            // which is empty for data decoded from Base64.
            if (slimeData.IsBeforeVersion(2, 3, 0))
            {
                if (slimeData.decoData != null && slimeData.decoData.Count > 0)
                {
                    slimeData.decoData[0].decoName = fname;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            throw;
        }
        finally
        {
            // The stream is closed on success and on failure, and errors are logged and rethrown
            // to the caller.
            data.Close();
        }

        return slimeData;
    }

    public static void Load(string fname, Slimer slimer)
    {
        SlimeData slimeData = GetSlimeData(fname);

        if (slimeData != null)
        {
            slimeData.Apply(slimer);
        }
    }

    public static string GetBase64CompressedSlimeData(string fname)
    {
        var ws = GameUtils.ReadFromFile(SolveSlimeFilename(fname));

        // A read error surfaces as FileNotFoundException with the unresolved name.
        if (!string.IsNullOrEmpty(ws.error))
        {
            throw new FileNotFoundException("Unable to open file: " + fname);
        }

        using (var ms = new MemoryStream())
        {
            // Disposing the deflate stream before ToArray writes its final compressed block, and
            // ToArray still works on a closed MemoryStream.
            using (var defl = new DeflateStream(ms, CompressionMode.Compress))
            {
                using (MemoryStream bs = new MemoryStream(ws.bytes))
                {
                    GameUtils.CopyTo(bs, defl);
                }
            }
            return GameUtils.Base64UriSafeEncode(ms.ToArray());
        }
    }

    public static void CreateSlimeFromBase64Compressed(string b64str, Slimer slimer)
    {
        byte[] gzippedData = GameUtils.Base64UriSafeDecode(b64str);

        using (var ms = new MemoryStream(gzippedData))
        {
            using (var defl = new DeflateStream(ms, CompressionMode.Decompress))
            {
                using (MemoryStream bs = new MemoryStream())
                {
                    GameUtils.CopyTo(defl, bs);
                    // An empty name means no file stands behind this data, so a legacy upgrade
                    // that would need to rewrite a file throws instead.
                    SlimeData slimeData = CreateSlimeDataFromBytes(bs.ToArray(), string.Empty);
                    if (slimeData != null)
                    {
                        try
                        {
                            // The flag is on only while Apply runs and is turned off in finally,
                            // even if Apply throws.
                            MissingSlimeElementException.isEnabled = true;
                            slimeData.Apply(slimer);
                        }
                        finally
                        {
                            MissingSlimeElementException.isEnabled = false;
                        }
                    }
                }
            }
        }
    }

}

/// <summary>
/// Restricts deserialisation to the listed slime types. Names must match a type's FullName exactly,
/// except that List&lt;DecoElementData&gt; is matched by prefix because its name embeds assembly
/// details. The assembly name is ignored, and any other type throws a SerializationException that
/// aborts the load.
/// </summary>
class SlimeDataBinder : SerializationBinder
{
    static readonly Type[] slimeTypes = new Type[] {
        typeof(SlimeData), typeof(MaterialData), typeof(AudioSourceData), typeof(LightData), typeof(DecoElementData),
        typeof(SerializableColor), typeof(SerializableVector3), typeof(SerializableQuaternion),
        typeof(SpecialEffect), typeof(FlipProtectionLevel), typeof(LightType)
    };

    public override Type BindToType(string assemblyName, string typeName)
    {
        if (typeName.StartsWith("System.Collections.Generic.List`1[[DecoElementData,"))
        {
            return typeof(List<DecoElementData>);
        }
        foreach (Type type in slimeTypes)
        {
            if (type.FullName == typeName)
            {
                return type;
            }
        }
        throw new SerializationException("Unexpected type in slime data: " + typeName);
    }
}
