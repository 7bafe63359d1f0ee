/*
 * Converts Unity materials, audio sources, lights and decoration elements to and from serializable
 * records that keep resource names and numeric settings instead of live object references. Each
 * record's constructor reads a live object and stamps it with SlimeStorage.currentVersion. Its
 * Apply or GetMaterial method loads resources by name from the SlimeStorage resource paths and
 * writes the stored values back. DecoElement holds loaded GameObject and Material references,
 * while DecoElementData holds the matching names and MaterialData records. Resources that cannot
 * be found are reported through MissingSlimeElementException.throwIfEnabled, which either throws
 * or only logs a warning.
 */
using UnityEngine;
using UnityEngine.Rendering;

[System.Serializable]
public class MaterialData {
    public string name;
    public SerializableColor color;
    public string mainTx;
    public string normalTx;
    public string detailAlbedoTx;
    public string metallicTx;
    public float smoothness;
    public float smoothnessMetallic;
    public float metallic;
    public float normalScale;
    public SerializableVector3 txOffset;
    public SerializableVector3 txScale;
    public bool isEmission;
    public SerializableColor emissionColor;
    public byte[] userTexturePng;
    public byte[] version;

    /// <summary>
    /// Captures a material by its cleaned name and shader property values. With a null material,
    /// every field except version keeps its default value.
    /// </summary>
    public MaterialData(Material mat) {
        this.version = SlimeStorage.currentVersion;
        if (mat != null) {
            this.name = GameUtils.CleanObjName(mat.name);
            // This particle shader keeps its tint in _EmisColor rather than the main color, so it
            // is read from there. Apply writes the stored color to both properties.
            if (mat.shader.name == "Mobile/Particles/VertexLit Blended") {
                this.color = mat.GetColor("_EmisColor");
            } else {
                this.color = mat.color;
            }
            this.mainTx = mat.mainTexture == null ? string.Empty : mat.mainTexture.name;
            // Only the user texture has no resource that can be reloaded by name, so its pixels
            // are embedded as PNG bytes. Every other texture is stored by name alone.
            if (this.mainTx == SlimeStorage.USER_TEXTURE) {
                var tx = (Texture2D)mat.mainTexture;
                this.userTexturePng = tx.EncodeToPNG();
			}
            // A texture that is not set is recorded as an empty string, which LoadTexture turns
            // back into no texture.
            Texture bumpMap = mat.GetTexture("_BumpMap");
            this.normalTx = bumpMap == null ? string.Empty : bumpMap.name;
            Texture detailAlbedoMap = mat.GetTexture("_DetailAlbedoMap");
            this.detailAlbedoTx = detailAlbedoMap == null ? string.Empty : detailAlbedoMap.name;
            Texture metallicGlossMap = mat.GetTexture("_MetallicGlossMap");
            this.metallicTx = metallicGlossMap == null ? string.Empty : metallicGlossMap.name;
            this.metallic = mat.GetFloat("_Metallic");
            // smoothness comes from _GlossMapScale and smoothnessMetallic from _Glossiness. Apply
            // writes smoothness back to both _Shininess and _GlossMapScale.
            this.smoothness = mat.GetFloat("_GlossMapScale");
            this.smoothnessMetallic = mat.GetFloat("_Glossiness");
            this.normalScale = mat.GetFloat("_BumpScale");
            this.txOffset = mat.mainTextureOffset;
            this.txScale = mat.mainTextureScale;
            this.isEmission = mat.IsKeywordEnabled("_EMISSION");
            this.emissionColor = mat.GetColor("_EmissionColor");
        }
    }

    /// <summary>
    /// Loads the named material asset and returns an instantiated copy with the stored values
    /// applied. It returns null for an empty name, and also when the asset is not found and
    /// throwIfEnabled does not throw.
    /// </summary>
    public Material GetMaterial() {
        if (this.name == string.Empty) {
            return null;
        }

		var mat = Resources.Load<Material>(SlimeStorage.MATERIAL_PATH + this.name);
		if(mat == null) {
            MissingSlimeElementException.throwIfEnabled("Missing Material: " + this.name);
            Debug.LogWarning("Unable to load material: " + SlimeStorage.MATERIAL_PATH + this.name);
			return null;
		}
		// Instantiating a copy keeps Apply from modifying the material asset that other objects
		// share.
		mat = GameObject.Instantiate(mat);

		Apply(mat);

		return mat;
    }

    /// <summary>
    /// Prefers the low-resolution texture folder unless render quality is High, then falls back to
    /// the full-resolution folder. A null or empty name returns null without reporting anything
    /// missing.
    /// </summary>
    Texture LoadTexture(string txname) {
        if (string.IsNullOrEmpty(txname)) {
            return null;
        }

        Texture res = null;
        if (Slimer.renderQuality != RenderQuality.High) {
            res = Resources.Load<Texture>(SlimeStorage.TEXTURE_LOW_PATH + txname);
        }

        if (res == null) {
            res = Resources.Load<Texture>(SlimeStorage.TEXTURE_PATH + txname);
        }

        // Reached only when neither folder holds the texture. If throwIfEnabled does not throw,
        // null is returned and the caller clears that material slot.
        if (res == null) {
            MissingSlimeElementException.throwIfEnabled("Missing Texture: " + txname);
        }

        return res;
    }

    /// <summary>
    /// Writes every stored value onto an existing material. Texture slots whose names are empty are
    /// set to null, so textures already on the target material are removed.
    /// </summary>
    public void Apply(Material mat) {
        mat.color = color;
        mat.SetColor("_EmisColor", color);

        if (userTexturePng != null) {
            // The 2x2 size is only a starting size, because LoadImage resizes the texture to the
            // PNG's dimensions. Naming it after mainTx means a MaterialData later built from this
            // material sees the same name and embeds the pixels again.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            tex.LoadImage(userTexturePng);
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.name = mainTx;
            tex.Apply();
            mat.mainTexture = tex;
		} else {
            mat.mainTexture = this.mainTx == string.Empty ? null : LoadTexture(this.mainTx);
		}
        mat.SetTexture("_BumpMap", LoadTexture(this.normalTx));

        var detailAlbedoTx = LoadTexture(this.detailAlbedoTx);
        mat.SetTexture("_DetailAlbedoMap", detailAlbedoTx);
        // The keyword follows whether the texture actually loaded rather than whether a name was
        // stored, so a texture that failed to load also turns the feature off.
        SetKeyword(mat, "_DETAIL_MULX2", detailAlbedoTx != null);

        var metallicGlossMap = LoadTexture(this.metallicTx);
        mat.SetTexture("_MetallicGlossMap", metallicGlossMap);
        SetKeyword(mat, "_METALLICGLOSSMAP", metallicGlossMap != null);

        mat.SetFloat("_Metallic", this.metallic);
        mat.SetFloat("_Shininess", this.smoothness);
        mat.SetFloat("_GlossMapScale", this.smoothness);
        mat.SetFloat("_Glossiness", this.smoothnessMetallic);
        mat.SetFloat("_BumpScale", this.normalScale);
        mat.mainTextureOffset = this.txOffset;
        mat.mainTextureScale = this.txScale;

        if (this.isEmission) {
            mat.EnableKeyword("_EMISSION");
        } else {
            mat.DisableKeyword("_EMISSION");
        }
        mat.SetColor("_EmissionColor", this.emissionColor);
    }

    /// <summary>
    /// Sets or clears a shader keyword and logs a warning whenever the keyword's current state
    /// differs from the requested one.
    /// </summary>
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
}

[System.Serializable]
public class AudioSourceData {
    public string clipName;
    public float pitch;
    public float volume;
    public byte[] version;

    /// <summary>
    /// Stores the clip by name only. The audio source must have a clip assigned, because clip.name
    /// is read directly.
    /// </summary>
    public AudioSourceData(AudioSource audioSrc) {
        this.version = SlimeStorage.currentVersion;
        this.clipName = audioSrc.clip.name;
        this.pitch = audioSrc.pitch;
        this.volume = audioSrc.volume;
    }

    public void Apply(AudioSource audioSrc) {
        // The clip is reloaded from the audio resource folder. If it is missing and throwIfEnabled
        // does not throw, the clip stays null but pitch and volume are still applied.
        audioSrc.clip = Resources.Load<AudioClip>(SlimeStorage.AUDIO_PATH + this.clipName);
        if (audioSrc.clip == null) {
            MissingSlimeElementException.throwIfEnabled("Missing AudioClip: " + this.clipName);
		}
        audioSrc.pitch = this.pitch;
        audioSrc.volume = this.volume;
    }
}

[System.Serializable]
public class LightData {
    public bool isActive;
    public LightType lightType;
    public float lightIntensity;
    public SerializableColor lightColor;
    public SerializableVector3 lightLocalPos;
    public SerializableQuaternion lightLocalRotation;
    public byte[] version;

    /// <summary>
    /// Used by SlimeData migration, which then fills in the fields one by one.
    /// </summary>
    public LightData() {
        version = SlimeStorage.currentVersion;
    }

    public LightData(Light l) {
        version = SlimeStorage.currentVersion;
        isActive = l.gameObject.activeSelf;
        lightType = l.type;
        lightIntensity = l.intensity;
        lightColor = l.color;
        lightLocalPos = l.transform.localPosition;
        lightLocalRotation = l.transform.localRotation;
    }

    /// <summary>
    /// Null lights are skipped, so callers can pass optional lights. The target light may be a
    /// different type from the saved one, in which case intensity is converted between point and
    /// directional lights.
    /// </summary>
    public void Apply(Light l) {
        if (l == null) {
            return;
        }
        l.color = lightColor;
        l.transform.localPosition = lightLocalPos;
        l.transform.localRotation = lightLocalRotation;
        if (lightType == l.type) {
            l.intensity = lightIntensity;
		} else if (lightType == LightType.Point && l.type == LightType.Directional) {
            // A saved point light with identity rotation would leave a directional light facing
            // along its default axis, so it is aimed at the world origin from its restored
            // position instead.
            var rot = lightLocalRotation.ToQuaternion();
            if (rot == Quaternion.identity) {
                l.transform.LookAt(Vector3.zero);
                // If the "LookAt" call failed, it is because the position and the direction are the same
                // (point in the same direction). Default to a (reasonable) angle in that case.
                if (l.transform.localRotation == Quaternion.identity) {
                    l.transform.localEulerAngles = new Vector3(10, -8, 0);
				}
			}

            // Scale down intensity the further away the point light was.
            // This is supposed to emulate a point light converted into a directional light.
            float distanceMult = 4 / Mathf.Max(l.transform.position.magnitude, 0.1f);
            // Example: a point light saved with intensity 2 that ends up 8 units from the origin
            // gets distanceMult 4/8 = 0.5 and intensity 1. At 2 units the result would be 2*2 = 4,
            // clamped to 1.7. The 0.1 floor keeps the divisor above zero at the origin.
            l.intensity = Mathf.Clamp(lightIntensity * distanceMult, 0.5f, 1.7f);
		} else if (lightType == LightType.Directional && l.type == LightType.Point) {
            // Scale the intensity by the distance of the light from the origin, with a lower bound.
            float normMagnitude = Mathf.Max(l.transform.position.magnitude, 0.1f) / 4;
            // Example: a directional light saved with intensity 1, applied to a point light 8
            // units from the origin, gets 8/4 = 2 and intensity 2. At 1 unit it gets 0.25, which
            // is raised to the 0.5 floor.
            l.intensity = Mathf.Max(0.5f, lightIntensity * normMagnitude);
		} else {
            Debug.LogError("Unsupported light types: (lightType=" + lightType + ", l.type=" + l.type);
            // Any other pair of light types keeps the raw stored intensity after the error is
            // logged.
            l.intensity = lightIntensity;
		}
    }
}

/// <summary>
/// Runtime form of a decoration, holding the loaded child prefab and instanced materials that are
/// resolved from a DecoElementData.
/// </summary>
[System.Serializable]
public class DecoElement {
    public string decoName = string.Empty;
    public GameObject childObject;
    public int childCount = 1000;
    [Range(0.1f, 10)]
    public float childScale = 1;
    public Material[] childMaterials;
    public bool allowChild3dRotation;

    public bool allowChildStretch;
    [Range(0, 2)]
    public float childHeight;

    /// <summary>
    /// An empty childObject name leaves the prefab null without reporting it as missing. A null
    /// MaterialData entry leaves a null slot, so material indices stay aligned with the saved
    /// array.
    /// </summary>
    public DecoElement(DecoElementData src) {
        this.childObject = null;
        if (src.childObject != string.Empty) {
            this.childObject = Resources.Load<GameObject>(SlimeStorage.MESH_PATH + src.childObject);
            if (this.childObject == null) {
                MissingSlimeElementException.throwIfEnabled("Missing GameObject: " + src.childObject);
            }
        }
        this.childMaterials = null;
        if (src.childMaterials != null) {
            this.childMaterials = new Material[src.childMaterials.Length];
            for (int i = 0; i < src.childMaterials.Length; ++i) {
                if (src.childMaterials[i] != null) {
                    this.childMaterials[i] = src.childMaterials[i].GetMaterial();
                }
            }
        }
        this.decoName = src.decoName;
        this.childCount = src.childCount;
        this.allowChild3dRotation = src.allowChild3dRotation;
        this.allowChildStretch = src.allowChildStretch;
        // A stored scale of 0 is treated as unset and replaced by 1, so children never get zero
        // size.
        this.childScale = src.childScale == 0 ? 1 : src.childScale;
        this.childHeight = src.childHeight;
    }
}

[System.Serializable]
public class DecoElementData {
    public string decoName = string.Empty;
    public string childObject;
    public int childCount = 1000;
    public float childScale = 1;
    public MaterialData[] childMaterials;
    public bool allowChild3dRotation;

    public bool allowChildStretch;
    public float childHeight;

    /// <summary>
    /// Used by SlimeData migration to build a record field by field.
    /// </summary>
    public DecoElementData() { }

    public DecoElementData(DecoElement src) {
        this.childObject = src.childObject == null ? string.Empty : GameUtils.CleanObjName(src.childObject.name);
        this.childMaterials = null;
        // An empty material array is saved as null rather than a zero-length array. DecoElement
        // then leaves its own childMaterials null.
        if (src.childMaterials != null && src.childMaterials.Length > 0) {
            this.childMaterials = new MaterialData[src.childMaterials.Length];
            for (int i = 0; i < src.childMaterials.Length; ++i) {
                // A null material still produces a MaterialData, in which only version is set.
                this.childMaterials[i] = new MaterialData(src.childMaterials[i]);
            }
        }
        this.decoName = src.decoName;
        this.childCount = src.childCount;
        this.allowChild3dRotation = src.allowChild3dRotation;
        this.allowChildStretch = src.allowChildStretch;
        this.childScale = src.childScale;
        this.childHeight = src.childHeight;
    }
}
