/*
 * Serializable snapshot of a Slimer's settings, audio, light, materials and decorations, built by
 * the constructor from a live slime and written back by Apply. Apply copies the scalar settings
 * first, then audio, lights, renderer materials and decorations, and calls slime.Init last so
 * initialization sees the restored values. After deserialization, OnDeserializedMethod upgrades
 * records from older versions. It fills in defaults and moves the deprecated flat fields into
 * lightData and decoData, comparing versions through SlimeStorage.VerToNum.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Runtime.Serialization;
using System.Collections.Generic;

[System.Serializable]
public class SlimeData {
    public byte[] version;
    public string slimeUUID;
    public SerializableColor ambientLightColor;
    public SpecialEffect specialEffect;
    public bool overrideTextureHue;
    public float textureHue;
    public SerializableColor textureOverrideColor;
    public bool applyInitialForces;
    public float refractionLevel;
    public float velocityDecay;
    public float stretchFactor;
    public float tightnessFactor;
    public float physicsSpeed;
    public float materialStickiness;
    public float pokeEffect;
    public float relativeMovementConstraint;
    public bool isFixedDuringSwipe = true;
    public FlipProtectionLevel flipProtectionLevel;
    public float fingerPressStrength;
    public float fingerRadius = 1;
    public float fingerStrength = 1;
    public bool isStickyBubble;
    public float bubbleFrequency;
    public AudioSourceData audioMove;
    public AudioSourceData audioStart;
    public AudioSourceData audioStop;
    public float movementSoundDecayDuration;
    public bool isStartAudioPlaying;
    public LightData lightData;
    public bool hasLightData;
    // Deprecated.
    public LightType lightType;
    // Deprecated.
    public float lightIntensity;
    // Deprecated.
    public SerializableColor lightColor;
    // Deprecated.
    public SerializableVector3 lightLocalPos;
    // Deprecated.
    public SerializableQuaternion lightLocalRotation;
    // Deprecated.
    public string childObject;
    // Deprecated.
    public MaterialData[] childMaterials;
    // Deprecated.
    public int childCount;
    // Deprecated.
    public bool allowChild3dRotation;
    // Deprecated.
    public bool allowChildStretch;
    // Deprecated.
    public float childScale;
    // Deprecated.
    public float childHeight;

    /// <summary>
    /// Empty by default. The constructor replaces it only when the slime has a decoration list, and
    /// migration replaces it for records older than 2.3.0.
    /// </summary>
    public List<DecoElementData> decoData = new List<DecoElementData>();
    public string canisterID = string.Empty;

    public MaterialData slimeMat1;
    public MaterialData slimeMat2;

    /// <summary>
    /// Requires a MeshRenderer on the slime and all three audio sources with clips assigned. The
    /// light is optional and is stored as null when absent.
    /// </summary>
    public SlimeData(Slimer slime) {
        version = SlimeStorage.currentVersion;
        slimeUUID = slime.slimeUUID;
        ambientLightColor = slime.ambientLightColor;
        specialEffect = slime.specialEffect;
        overrideTextureHue = slime.overrideTextureHue;
        textureOverrideColor = slime.textureOverrideColor;
        applyInitialForces = slime.applyInitialForces;
        refractionLevel = slime.refractionLevel;
        velocityDecay = slime.velocityDecay;
        stretchFactor = slime.stretchFactor;
        tightnessFactor = slime.tightnessFactor;
        physicsSpeed = slime.physicsSpeed;
        materialStickiness = slime.materialStickiness;
        pokeEffect = slime.pokeEffect;
        relativeMovementConstraint = slime.relativeMovementConstraint;
        isFixedDuringSwipe = slime.isFixedDuringSwipe;
        flipProtectionLevel = slime.flipProtectionLevel;
        fingerPressStrength = slime.fingerPressStrength;
        fingerRadius = slime.fingerRadius;
        fingerStrength = slime.fingerStrength;
        isStickyBubble = slime.isStickyBubble;
        bubbleFrequency = slime.bubbleFrequency;
        canisterID = slime.canisterID;
        audioMove = new AudioSourceData(slime.audioSlimeMove);
        audioStart = new AudioSourceData(slime.audioSlimeStart);
        audioStop = new AudioSourceData(slime.audioSlimeStop);
        movementSoundDecayDuration = slime.movementSoundDecayDuration;
        isStartAudioPlaying = slime.isStartAudioPlaying;

        var l = slime.slimelight;
        if (l != null) {
            lightData = new LightData(l);
        } else {
            lightData = null;
        }

        var mat = slime.GetComponent<MeshRenderer>().material;
        slimeMat1 = new MaterialData(mat);
        // At most two renderer materials are recorded, and slimeMat2 is null when the renderer has
        // only one.
        slimeMat2 = slime.GetComponent<MeshRenderer>().materials.Length > 1 ? new MaterialData(slime.GetComponent<MeshRenderer>().materials[1]) : null;

        if (slime.decoData != null) {
            decoData = new List<DecoElementData>(slime.decoData.Count);
            foreach (DecoElement elem in slime.decoData) {
                decoData.Add(new DecoElementData(elem));
            }
        }
    }

    /// <summary>
    /// Every value, audio record, light, material and decoration is set before slime.Init runs.
    /// </summary>
    public void Apply(Slimer slime) {
        slime.slimeUUID = this.slimeUUID;
        slime.ambientLightColor = this.ambientLightColor;
        slime.specialEffect = this.specialEffect;
        slime.overrideTextureHue = this.overrideTextureHue;
        // textureHue is not copied to the slime; it is only used by the pre-1.7.0 migration to
        // derive textureOverrideColor.
        slime.textureOverrideColor = this.textureOverrideColor.ToColor();
        slime.applyInitialForces = this.applyInitialForces;
        slime.refractionLevel = this.refractionLevel;
        slime.velocityDecay = this.velocityDecay;
        slime.stretchFactor = this.stretchFactor;
        slime.tightnessFactor = this.tightnessFactor;
        slime.physicsSpeed = this.physicsSpeed;
        slime.materialStickiness = this.materialStickiness;
        slime.pokeEffect = this.pokeEffect;
        slime.relativeMovementConstraint = this.relativeMovementConstraint;
        slime.isFixedDuringSwipe = this.isFixedDuringSwipe;
        slime.flipProtectionLevel = this.flipProtectionLevel;
        slime.fingerPressStrength = this.fingerPressStrength;
        slime.fingerRadius = this.fingerRadius;
        slime.fingerStrength = this.fingerStrength;
        slime.isStickyBubble = isStickyBubble;
        slime.bubbleFrequency = this.bubbleFrequency;
        slime.canisterID = this.canisterID;
        ApplyAudio(slime);
        // A stored 0 is treated as unset and becomes 0.8.
        slime.movementSoundDecayDuration = movementSoundDecayDuration == 0 ? 0.8f : movementSoundDecayDuration;
        slime.isStartAudioPlaying = this.isStartAudioPlaying;

        // The same light record is applied to the point, directional and child lights.
        // LightData.Apply skips any light that is null and converts intensity when a light's type
        // differs from the saved one.
        if (lightData != null) {
            lightData.Apply(slime.PointLight);
            lightData.Apply(slime.DirectionalLight);
            lightData.Apply(slime.childLight);
		}

        MeshRenderer renderer = slime.GetComponent<MeshRenderer>();
        if (renderer != null) {
            // The array has one slot per saved material. A null slimeMat1 or a material that fails
            // to load leaves a null entry.
            Material[] matList = new Material[slimeMat2 == null ? 1 : 2];
            matList[0] = slimeMat1 == null ? null : slimeMat1.GetMaterial();
            if (slimeMat2 != null) {
                matList[1] = slimeMat2.GetMaterial();
            }
            renderer.materials = matList;
        }

        ApplyChildren(slime);

        slime.Init();
    }

    /// <summary>
    /// Requires all three audio records to be non-null.
    /// </summary>
    public void ApplyAudio(Slimer slime) {
        this.audioMove.Apply(slime.audioSlimeMove);
        this.audioStart.Apply(slime.audioSlimeStart);
        this.audioStop.Apply(slime.audioSlimeStop);
    }
    /// <summary>
    /// With reset true, the default, the slime's decoration list is replaced and currentDecoIndex
    /// is set to 0. With reset false, the saved decorations are appended to the existing list.
    /// </summary>
    public void ApplyChildren(Slimer slime, bool reset=true) {

        if (reset) {
            slime.decoData = new List<DecoElement>();
            slime.currentDecoIndex = 0;
        }

        if (this.decoData != null) {
            foreach (DecoElementData data in this.decoData) {
                slime.decoData.Add(new DecoElement(data));
            }
        }
    }
    /// <summary>
    /// Builds a DecoElement from the first saved decoration only, so decoData must hold at least
    /// one record. The new element is appended when the list has fewer than currentDecoIndex + 1
    /// entries; otherwise it overwrites the last entry. Example: with 2 entries and
    /// currentDecoIndex 2 it is appended, while with currentDecoIndex 1 the entry at index 1 is
    /// replaced.
    /// </summary>
    public void ApplyChildrenTemp(Slimer slime) {
        DecoElement temp = new DecoElement(this.decoData[0]);

        if (slime.decoData.Count < slime.currentDecoIndex + 1) {
            slime.decoData.Add(temp);
        } else {
            slime.decoData[slime.decoData.Count - 1] = temp;
        }

    }

    private void SetKeyword(Material mat, string keyword, bool isEnabled) {
        if (mat.IsKeywordEnabled(keyword) != isEnabled) {
            Debug.LogWarning("Keyword was not previously enabled. This will probably not work on a mobile device");
        }
        if (isEnabled) {
            mat.EnableKeyword(keyword);
        } else {
            mat.DisableKeyword(keyword);
        }
    }

    // Make sure the data returned from loading the file is sufficient.
    // Fill entry defaults for later versions.
    [OnDeserialized()]
    internal void OnDeserializedMethod(StreamingContext context) {

        // Each IsBeforeVersion block runs for every older record, so an old save passes through
        // all the later upgrades in order. A later block can therefore rely on values set by an
        // earlier one.
        Debug.Log("SlimeData version: "+SlimeStorage.VerToStr(version, '.'));
        // Versions before 1.4.0 are only logged as errors, and the upgrades below still run.
        if (IsBeforeVersion(1, 4, 0)) {
            Debug.LogError("Illegal version: " + SlimeStorage.VerToStr(version, '.'));
        }
        if (IsBeforeVersion(1, 5, 0)) {
            this.lightType = LightType.Point;
        }
        // Before 1.6.0 the light lived in the deprecated flat fields, so they are moved into a new
        // LightData marked active. For pre-1.5.0 saves, the type was set to Point just above.
        if (IsBeforeVersion(1, 6, 0)) {
            this.lightData = new LightData();
            lightData.isActive = true;
            lightData.lightType = this.lightType;
            lightData.lightIntensity = this.lightIntensity;
            lightData.lightColor = this.lightColor;
            lightData.lightLocalPos = this.lightLocalPos;
            lightData.lightLocalRotation = this.lightLocalRotation;
		}
        if (IsBeforeVersion(1, 7, 0)) {
            // Older saves kept only a hue, so an override color is derived at half saturation and
            // half value. For example, hue 0 gives RGB (0.5, 0.25, 0.25).
            this.textureOverrideColor = Color.HSVToRGB(this.textureHue, 0.5f, 0.5f);
		}
        if (IsBeforeVersion(2, 1, 0)) {
            // Volumes in pre-2.1.0 saves are replaced with fixed values, with the move sound set
            // to 0. Null audio records are skipped.
            if (this.audioMove != null) this.audioMove.volume = 0;
            if (this.audioStart != null) this.audioStart.volume = 0.188f;
            if (this.audioStop != null) this.audioStop.volume = 0.15f;
        }
        if (IsBeforeVersion(2, 3, 0)) {
            // The single deprecated child decoration becomes the only entry of decoData, and its
            // decoName keeps the default empty string. Without a child object the list is empty,
            // so ApplyChildren adds no decorations.
            if (!string.IsNullOrEmpty(this.childObject)) {
                this.decoData = new List<DecoElementData>(1);
                var data = new DecoElementData();
                data.childObject = this.childObject;
                data.childMaterials = this.childMaterials;
                data.childCount = this.childCount;
                data.childScale = this.childScale;
                data.childHeight = this.childHeight;
                data.allowChild3dRotation = this.allowChild3dRotation;
                data.allowChildStretch = this.allowChildStretch;
				decoData.Add(data);
            } else {
                this.decoData = new List<DecoElementData>();
            }
		}
        if (IsBeforeVersion(2, 4, 0)) {
            // Records older than 2.4.0 get the default canister.
            this.canisterID = CreateElementCanister.DEFAULT_CANISTER;
		}
    }

    /// <summary>
    /// Compares versions as numbers built by SlimeStorage.VerToNum from three bytes. Omitted minor
    /// and patch parts default to 0, so IsBeforeVersion(2) means before 2.0.0.
    /// </summary>
    public bool IsBeforeVersion(byte v0, byte v1 = 0, byte v2 = 0) {
        return SlimeStorage.VerToNum(this.version) < SlimeStorage.VerToNum(v0, v1, v2);
	}
}
