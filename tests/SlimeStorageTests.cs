/*
 * Saves slimes built by SlimeFiles, or writes raw or altered files, then loads them into the
 * scene's active slime and checks what comes back. The checks cover materials, textures, audio,
 * lights, decorations, version upgrades, refused headers and types, shared base64 strings, quality
 * folders and user file names. Every test loads into the same Slimer.Instance, so each one checks
 * only values that its own load sets. The constructor runs before each test and switches to a new
 * asset folder. Tests that change statics such as renderQuality or currentVersion restore them in
 * finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

[Collection("Scene")]
public class SlimeStorageTests {
	readonly SceneFixture scene;
	public SlimeStorageTests(SceneFixture scene) {
		this.scene = scene;
		SlimeFiles.UseAssets();
	}

	static Slimer Target { get { return Slimer.Instance; } }

	/// <summary>
	/// Gives every value the round trip checks a non-default setting, then saves the slime under
	/// the persistent name.
	/// </summary>
	static Slimer SavedSource(string name) {
		Slimer src = SlimeFiles.Source(SlimeFiles.Deco("Bead", 3, false, false, SlimeFiles.Mat("Mat1", Color.green)));
		src.slimeUUID = "uuid-" + name;
		src.stretchFactor = 0.7f;
		src.canisterID = "c2";
		src.textureOverrideColor = new Color(0.2f, 0.4f, 0.6f);
		Material mat1 = src.GetComponent<MeshRenderer>().materials[0];
		mat1.mainTexture = Resources.Load<Texture>("Textures/Tex1");
		mat1.SetTexture("_BumpMap", Resources.Load<Texture>("Textures/Normal"));
		mat1.SetFloat("_GlossMapScale", 0.3f);
		mat1.mainTextureOffset = new Vector2(0.5f, 0.25f);
		mat1.EnableKeyword("_EMISSION");
		// No placeholder asset has this name, so its 4x2 size can only come back from the saved
		// file.
		var user = new Texture2D(4, 2) { name = SlimeStorage.USER_TEXTURE };
		src.GetComponent<MeshRenderer>().materials[1].mainTexture = user;
		SlimeStorage.Save(SlimeStorage.GetPersistentFname(name), src);
		return src;
	}

	[Fact]
	public void SaveThenLoadBringsTheSlimeBack() {
		SavedSource("saved");
		SlimeStorage.Load("saved", Target);

		Assert.Equal("uuid-saved", Target.slimeUUID);
		Assert.Equal(0.7f, Target.stretchFactor);
		Assert.Equal("c2", Target.canisterID);
		Material[] mats = Target.GetComponent<MeshRenderer>().materials;
		// Red comes from the source's own Mat1, not from the green material on the deco.
		Assert.Equal(new Color(1, 0, 0), mats[0].color);
		Assert.Equal("Tex1", mats[0].mainTexture.name);
		Assert.Equal("Normal", mats[0].GetTexture("_BumpMap").name);
		Assert.Equal(0.3f, mats[0].GetFloat("_GlossMapScale"));
		Assert.Equal(new Vector2(0.5f, 0.25f), mats[0].mainTextureOffset);
		Assert.True(mats[0].IsKeywordEnabled("_EMISSION"));
		Assert.Equal((4, 2, "__user"), (mats[1].mainTexture.width, mats[1].mainTexture.height, mats[1].mainTexture.name));
		Assert.Equal(("Stop", 1.5f, 0.25f), (Target.audioSlimeStop.clip.name, Target.audioSlimeStop.pitch, Target.audioSlimeStop.volume));
		Assert.Equal(1.2f, Target.PointLight.intensity);
		Assert.Equal("Bead", Target.decoData.Single().childObject.name);
		// The assertion allows for three children on the target besides the decorations, leaving
		// the Bead deco's count of 3.
		Assert.Equal(3, Target.transform.childCount - 3);
	}

	[Fact]
	public void TheScenesOwnSlimeLoadsBackWithItsArtAndSavesAgain() {
		// The constructor pointed dataPath at placeholders, while the fixture saved "mine" against
		// the real Assets, so the real folder is restored before loading it.
		Application.dataPath = Path.Combine(SceneFixture.Root, "Assets");
		SlimeStorage.Load("mine", Target);
		Assert.Equal("SlimeMat", GameUtils.CleanObjName(Target.GetComponent<MeshRenderer>().material.name));
		Assert.Equal(new[] { "SlimeMove", "SlimeStart", "SlimeStop" },
			new[] { Target.audioSlimeMove, Target.audioSlimeStart, Target.audioSlimeStop }.Select(a => a.clip.name));
		SlimeStorage.Save(SlimeStorage.GetPersistentFname("mine"), Target);
		// The check passes as long as neither the resave nor the round trip through a shared
		// string throws.
		SlimeStorage.CreateSlimeFromBase64Compressed(SlimeStorage.GetBase64CompressedSlimeData("mine"), Target);
	}

	[Fact]
	public void LightTypesConvertByDistance() {
		SavedSource("light");
		SlimeStorage.Load("light", Target);
		Light dir = Target.DirectionalLight;
		// A point light straight in front converts to a directional light at the default angle.
		Assert.Equal(1.2f, dir.intensity, 3);
		// Comparing the strings rounds away float noise in the angles.
		Assert.Equal(new Vector3(10, 352, 0).ToString(), dir.transform.localEulerAngles.ToString());

		dir.transform.localPosition = new Vector3(0, 0, -8);
		new LightData(dir).Apply(Target.PointLight);
		// Moving the light from z -4 to z -8 doubles the converted point light's intensity, from
		// 1.2 to 2.4.
		Assert.Equal(2.4f, Target.PointLight.intensity, 3);
	}

	[Fact]
	public void LowQualityTriesTheLowFoldersFirst() {
		SavedSource("low");
		// This is a static setting, put back to High in finally so later tests load normal assets
		// even if this load throws.
		Slimer.renderQuality = RenderQuality.Low;
		try {
			SlimeStorage.Load("low", Target);
		} finally {
			Slimer.renderQuality = RenderQuality.High;
		}
		Material mat = Target.GetComponent<MeshRenderer>().materials[0];
		// Tex1 has a Textures-Low copy and is taken from there, while Normal has none and falls
		// back to Textures.
		Assert.Same(Resources.Load<Texture>("Textures-Low/Tex1"), mat.mainTexture);
		Assert.Same(Resources.Load<Texture>("Textures/Normal"), mat.GetTexture("_BumpMap"));
	}

	[Fact]
	public void StreamingAssetsServeWhenNoPersistentFileHasTheName() {
		// Saved only under the asset name, so the load can find it only through the streaming
		// assets.
		SlimeStorage.Save(SlimeStorage.GetAssetFname("shipped"), SlimeFiles.Source());
		SlimeStorage.Load("shipped", Target);
		Assert.Equal("Mat1", GameUtils.CleanObjName(Target.GetComponent<MeshRenderer>().materials[0].name));
	}

	static void SaveAsVersion(string name, Slimer src, params byte[] version) {
		// Swaps the static version bytes for one save and restores them in finally, even if the
		// save throws.
		byte[] current = SlimeStorage.currentVersion;
		SlimeStorage.currentVersion = version;
		try {
			SlimeStorage.Save(SlimeStorage.GetPersistentFname(name), src);
		} finally {
			SlimeStorage.currentVersion = current;
		}
	}

	[Fact]
	public void OlderVersionsUpgrade() {
		Slimer src = SlimeFiles.Source();
		src.audioSlimeStop.volume = 1;
		SaveAsVersion("old", src, 2, 0, 0);
		SlimeData data = SlimeStorage.GetSlimeData("old");
		// The source's stop volume of 1 is not kept: a 2.0.0 file comes back with 0.15, no
		// decorations and the default canister.
		Assert.Equal(0.15f, data.audioStop.volume);
		Assert.Empty(data.decoData);
		Assert.Equal(CreateElementCanister.DEFAULT_CANISTER, data.canisterID);

		src.slimeUUID = string.Empty;
		SaveAsVersion("legacy", src, 1, 6, 0);
		// A 1.6.0 file with an empty UUID gets one when read, and a second read gives the same
		// UUID.
		string uuid = SlimeStorage.GetSlimeData("legacy").slimeUUID;
		Assert.NotEmpty(uuid);
		Assert.Equal(uuid, SlimeStorage.GetSlimeData("legacy").slimeUUID);
	}

	[Serializable]
	public class Foreign {
		/// <summary>
		/// Set only if BinaryFormatter builds an instance, which the last check expects never to
		/// happen.
		/// </summary>
		public static bool built;
		[OnDeserialized] void Built(StreamingContext context) { built = true; }
	}

	[Fact]
	public void UnsupportedVersionsHeadersAndTypesAreRefused() {
		SaveAsVersion("future", SlimeFiles.Source(), 2, 5, 0);
		// A file marked 2.5.0 is refused on read.
		Assert.Throws<SerializationException>(() => SlimeStorage.GetSlimeData("future"));
		File.WriteAllBytes(SlimeStorage.GetPersistentFname("junk"), new byte[64]);
		Assert.Equal("Illegal CutoutStorage file header", Assert.Throws<IOException>(() => SlimeStorage.GetSlimeData("junk")).Message);

		// A shared string whose data is another serializable type: the type is never built.
		string path = SlimeStorage.GetPersistentFname("foreign");
		SlimeStorage.Save(path, SlimeFiles.Source());
		var file = new MemoryStream();
		// Keeps the first 11 bytes of a real save and writes a Foreign graph after them.
		file.Write(File.ReadAllBytes(path), 0, 11);
		new BinaryFormatter().Serialize(file, new Foreign());
		File.WriteAllBytes(path, file.ToArray());
		string shared = SlimeStorage.GetBase64CompressedSlimeData("foreign");
		// The data is refused with a SerializationException before any Foreign is built.
		Assert.Throws<SerializationException>(() => SlimeStorage.CreateSlimeFromBase64Compressed(shared, Target));
		Assert.False(Foreign.built);
	}

	[Fact]
	public void MissingAssetsWarnOnLoadButThrowFromASharedString() {
		Slimer src = SlimeFiles.Source();
		src.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Standard")) { name = "Ghost" };
		SlimeStorage.Save(SlimeStorage.GetPersistentFname("ghost"), src);

		SlimeStorage.Load("ghost", Target);
		// Loading from a file only warns about the unknown material and carries on.
		Assert.Contains(scene.Logs, l => l.type == LogType.Warning && l.text == "Missing Material: Ghost");
		string shared = SlimeStorage.GetBase64CompressedSlimeData("ghost");
		Assert.Throws<MissingSlimeElementException>(() => SlimeStorage.CreateSlimeFromBase64Compressed(shared, Target));
		// The test expects the flag to be off once the call has thrown.
		Assert.False(MissingSlimeElementException.isEnabled);
	}

	[Fact]
	public void UserFileNamesCarryVersionsAndLabel() {
		string fname = SlimeStorage.CreateUserFname("id1", true, false, "My/Slime?", "dc", "q");
		// Expected layout: __user_q and digits, then the version 2-4-0, the id, the two flags as 1
		// and 0, and dc, joined by dollar signs, with the label after @.
		Assert.Matches(@"^__user_q\d+\$2-4-0\$id1\$1\$0\$dc@", fname);
		// The label after @ gives back the original text, slash and question mark included.
		Assert.Equal("My/Slime?", SlimeStorage.DecodeSlimeLabel(fname.Split('@')[1]));
		Assert.Equal("???", SlimeStorage.DecodeSlimeLabel("Pz8/"));
		// Text that is not base64 yields an empty label and logs a warning.
		Assert.Equal(string.Empty, SlimeStorage.DecodeSlimeLabel("not base64!"));
		Assert.Contains(scene.Logs, l => l.type == LogType.Warning && l.text.StartsWith("Invalid label format"));
	}

	[Fact]
	public void SharedStringCreatesTheSameSlime() {
		SavedSource("share");
		string shared = SlimeStorage.GetBase64CompressedSlimeData("share");
		Assert.DoesNotContain("/", shared);
		// The UUID is changed first, so getting uuid-share back shows the data came from the
		// string.
		Target.slimeUUID = "other";
		SlimeStorage.CreateSlimeFromBase64Compressed(shared, Target);
		Assert.Equal("uuid-share", Target.slimeUUID);
		Assert.Equal("Tex1", Target.GetComponent<MeshRenderer>().materials[0].mainTexture.name);
		Assert.Throws<FileNotFoundException>(() => SlimeStorage.GetBase64CompressedSlimeData("nowhere"));
	}
}
