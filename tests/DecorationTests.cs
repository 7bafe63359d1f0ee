/*
 * Tests decorations loaded from a saved slime: how many copies are built, their materials and
 * tilt, and how they follow the mesh. A source slime with bead and star decorations is saved and
 * loaded twice, then the mesh vertices are changed and frames are run so the copies can move,
 * scale and turn. Last, hiding and showing the slime graphics covers the copies as well as the
 * mesh.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Scene")]
public class DecorationTests {
	public DecorationTests(SceneFixture scene) { SlimeFiles.UseAssets(); }

	static Transform[] Copies(string mesh) {
		// Unity names an instantiated copy after its source plus "(Clone)", which is how
		// decoration copies are found among the slime's children.
		return Slimer.Instance.transform.Cast<Transform>().Where(t => t.name == mesh + "(Clone)").ToArray();
	}

	/// <summary>
	/// Maps a Unity Euler angle in [0, 360) to [-180, 180); for example 350 gives 530 % 360 - 180 =
	/// -10.
	/// </summary>
	static float Signed(float angle) { return (angle + 180) % 360 - 180; }

	[Fact]
	public void DecorationsAreBuiltOnceAndFollowTheVertices() {
		Slimer src = SlimeFiles.Source(
			SlimeFiles.Deco("Bead", 5, true, false, SlimeFiles.Mat("Mat1", Color.green), SlimeFiles.Mat("Mat2", Color.cyan)),
			SlimeFiles.Deco("Star", 3, false, true));
		SlimeStorage.Save(SlimeStorage.GetPersistentFname("decos"), src);
		SlimeStorage.Load("decos", Slimer.Instance);
		// Loading a second time must not add copies, so the counts below still match 5 beads and 3
		// stars.
		SlimeStorage.Load("decos", Slimer.Instance);

		Transform[] beads = Copies("Bead"), stars = Copies("Star");
		Assert.Equal(5, beads.Length);
		Assert.Equal(3, stars.Length);
		// The two bead materials alternate over the five beads.
		Assert.Equal(new[] { "Mat1", "Mat2", "Mat1", "Mat2", "Mat1" }, beads.Select(b => GameUtils.CleanObjName(b.GetComponent<MeshRenderer>().material.name)));
		Assert.All(beads, b => Assert.InRange(Signed(b.localEulerAngles.z), -20.01f, 20.01f));

		Example.RunFrames(1);
		Vector3[] before = beads.Concat(stars).Select(t => t.position).ToArray();
		Vector3[] scales = beads.Select(b => b.localScale).ToArray();
		Vector3[] verts = Slimer.Instance.vertices;
		for (int i = 0; i < verts.Length; i++) {
			// Widens the mesh by 1.5, shifts it 1 to the right and sets z to 0 or 0.5 on alternate
			// rows of xmax vertices, so every decoration has to move and the stars have to tilt.
			verts[i] = new Vector3(verts[i].x * 1.5f + 1, verts[i].y, (i / Slimer.Instance.xmax) % 2 * 0.5f);
		}
		Example.RunFrames(1);
		// One frame after the change the bead scale is still within about 1% of its old value, so
		// it grows gradually; after 100 more frames it is 15–20% larger.
		Assert.All(beads, (b, i) => Assert.InRange(b.localScale.x / scales[i].x, 0.99f, 1.02f));
		Example.RunFrames(100);

		Assert.All(beads.Concat(stars), (t, i) => Assert.NotEqual(before[i].x, t.position.x));
		Assert.All(beads, b => Assert.Equal((0f, 0f), (b.localEulerAngles.x, b.localEulerAngles.y)));
		// Beads stay flat while stars tilt, by 1 to 40 degrees summed over x and y.
		Assert.All(stars, s => Assert.InRange(Math.Abs(Signed(s.localEulerAngles.x)) + Math.Abs(Signed(s.localEulerAngles.y)), 1f, 40.01f));
		Assert.All(beads, (b, i) => Assert.InRange(b.localScale.x / scales[i].x, 1.15f, 1.2f));

		Slimer.Instance.DisableSlimeGraphics();
		Assert.False(beads[0].gameObject.activeSelf || Slimer.Instance.GetComponent<MeshRenderer>().enabled);
		Slimer.Instance.EnableSlimeGraphics();
		Assert.True(beads[0].gameObject.activeSelf && Slimer.Instance.GetComponent<MeshRenderer>().enabled);
	}
}
