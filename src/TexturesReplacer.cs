/*
 * Swaps textures on scene materials for copies loaded from the CopiedTextures folder under
 * Resources, matching by texture name. A static map, built lazily from the batch table, holds one
 * entry per texture file name, starting as null for not yet loaded. Loading either caches the
 * texture or removes the entry when no resource exists. ReplaceTexturesAccordingToQuality applies
 * the map to every renderer's shared materials. GetTexture serves single textures with a fallback
 * to the plain resource path. Clear discards the map so the next call rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public static class TexturesReplacer
{
    public const string TexturesFolder = "CopiedTextures";

    public enum CustomTextureQuality
    {
        Low,
        Medium,
        High,
        Ultra
    }

    private struct TextureImporterBatch
    {
        public CustomTextureQuality MinimalQuality;
        public string[] Textures;
    }

    /// <summary>
    /// Paths count only for their file names: the skies path ending in Dusk1.png becomes key Dusk1,
    /// so two paths with the same file name share one entry.
    /// </summary>
    private static TextureImporterBatch[] Batches =
    {
        new TextureImporterBatch
        {
            MinimalQuality = CustomTextureQuality.Medium,
            Textures = new[]
            {
                "Assets/3D/Objects/Skies/Textures/CHT_night.png",
                "Assets/3D/Objects/Skies/Textures/DH_midday.png",
                "Assets/3D/Objects/Skies/Textures/Dusk1.png",
                "Assets/3D/Objects/Skies/Textures/Dusk2.png",
                "Assets/3D/Objects/Skies/Textures/Dusk3.png"
            }
        },
        new TextureImporterBatch
        {
            MinimalQuality = CustomTextureQuality.High,
            Textures = new[]
            {
                // Atlases move
                "Assets/Sprite Atlases/GUICityMap.png",
                "Assets/Sprite Atlases/GUICityMap2.png",
                "Assets/Sprite Atlases/GUICityMap3.png",
                "Assets/Sprite Atlases/GUICityMap4.png",
                "Assets/Sprite Atlases/GUICommon.png",
                "Assets/Sprite Atlases/GUICommon2.png",
                "Assets/Sprite Atlases/GUIHud.png",
                "Assets/Sprite Atlases/GUIHud2.png",
                "Assets/Sprite Atlases/GUIHud3.png",
                "Assets/Sprite Atlases/GUIHud4.png",
                "Assets/Sprite Atlases/GUIHudAdditive.png",
                "Assets/Sprite Atlases/GUILocations.png",
                "Assets/Sprite Atlases/GUIProgressBar.png",
                "Assets/Sprite Atlases/HealthBar.png",
                "Assets/Sprite Atlases/PlayerHealthBar.png",
                "Assets/Sprite Atlases/ProgressBar.png",

                "Assets/Ui/CityMap/map_left.png",
                "Assets/Ui/CityMap/map_top_right.png",
                "Assets/Ui/CityMap/map_down_right.png",
                "Assets/Ui/CityMap/LightSpot.png"
            }
        },
        new TextureImporterBatch
        {
            MinimalQuality = CustomTextureQuality.Medium,
            Textures = new[]
            {
                "Assets/Ui/Common/zombies_back.png"
            }
        }
    };

    static private Dictionary<string, Texture2D> textureMap = null;

    private static void InitTextureMap()
    {
        textureMap = new Dictionary<string, Texture2D>();
        foreach (var batch in Batches)
        {
            // Enum values follow declaration order Low < Medium < High < Ultra, so High and Ultra
            // batches are skipped; here the first and last batches enter the map and the High
            // batch does not.
            if (batch.MinimalQuality > CustomTextureQuality.Medium)
            {
                continue;
            }

            foreach (var texturePath in batch.Textures)
            {
                var name = Path.GetFileNameWithoutExtension(texturePath);
                textureMap[name] = null;
            }
        }
    }

    public static void Clear()
    {
        // Dropping the map also drops every cached texture; the next lookup rebuilds all entries
        // as null.
        textureMap = null;
    }

    // Can be used in scripts after scenes are loaded.
    public static void ReplaceTexturesAccordingToQuality()
    {
        if (textureMap == null)
        {
            InitTextureMap();
        }

        // Each shared material is handled once even when many renderers use it, and a change to a
        // shared material shows on every renderer that uses it.
        var renderedMaterials = new HashSet<Material>();
        foreach (var r in Object.FindObjectsOfType(typeof(Renderer)))
        {
            foreach (var mat in (r as Renderer).sharedMaterials)
            {
                if (mat == null)
                {
                    continue;
                }

                if (!renderedMaterials.Add(mat))
                {
                    continue;
                }

                if (mat.mainTexture == null)
                {
                    continue;
                }

                // Textures whose names are not map keys, or whose copy cannot be loaded, leave the
                // material unchanged.
                var texture = LoadReplacingTexture(mat.mainTexture.name);
                if (!texture) continue;
                mat.mainTexture = texture;
                Debug.Log("Replacing texture: " + texture);
            }
        }
    }

    private static Texture2D LoadReplacingTexture(string textureName)
    {
        if (textureMap == null)
        {
            InitTextureMap();
        }

        Texture2D replacer;
        if (!textureMap.TryGetValue(textureName, out replacer))
        {
            return null;
        }

        if (replacer == null)
        {
            // For key Dusk1 this loads CopiedTextures/Dusk1.
            var res = Resources.Load(TexturesFolder + "/" + textureName);
            if (!res)
            {
                // Removing the key makes later calls return null at once instead of trying the
                // load again.
                textureMap.Remove(textureName);
                return null;
            }

            replacer = res as Texture2D;
            // A resource that exists but is not a Texture2D returns null while the entry stays
            // null, so the next call loads it again.
            if (!replacer)
            {
                return null;
            }

            textureMap[textureName] = replacer;
        }

        return replacer;
    }

    public static Texture2D GetTexture(string name)
    {
        if (textureMap == null)
        {
            InitTextureMap();
        }

        // Logs only when a replacement is already cached for this name.
        if (textureMap.ContainsKey(name) && textureMap[name] != null)
        {
            Debug.LogWarning(String.Format("replaced: {0} -> {1}", name, textureMap[name]));
        }

        Texture2D replacer;
        if (!textureMap.TryGetValue(name, out replacer))
        {
            // Names outside the map load straight from Resources under the given name.
            return Resources.Load(name) as Texture2D;
        }

        if (replacer != null)
        {
            return replacer;
        }

        // Load and skip subsequent calls
        replacer = LoadReplacingTexture(name);
        // A failed replacement falls back to the resource at the plain name; Unity's bool test
        // treats null and destroyed objects alike.
        return !replacer ? Resources.Load(name) as Texture2D : replacer;
    }
}
