/*
 * Persistent singleton serving sprites from four sources: a transparent default, a preloaded list
 * searched by name, image files on disk, and Resources. Resources loads are counted per texture,
 * so a texture is unloaded only after every GetResourceSprite call for it has been matched by a
 * release. The static entry points return null or false when no instance exists.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SpriteManager : BetterSingleton<SpriteManager>
{
    /// <summary>
    /// Null while no instance exists, which IsTransparent guards against.
    /// </summary>
    public static Sprite TransparentSprite => Instance == null ? null : Instance.transparentSprite;

    [Header("Default Sprites")]
    [SerializeField] Sprite transparentSprite;
    
    [Header("Preloaded Sprites")]
    [SerializeField] List<Sprite> commonSprites;

    private List<Sprite> CommonSprites
    {
        // Lazily creates the list so a null serialized list still searches as empty.
        get { return commonSprites ?? (commonSprites = new List<Sprite>()); }
    }
    
    TextureCounter resourceTextureCounter;

    
    private TextureCounter ResourceTextureCounter { get { return resourceTextureCounter ?? (resourceTextureCounter = new TextureCounter()); } }

    public static Sprite GetPreloadedSprite(string spriteName)
    {
        // Linear scan by name; the first match wins, and null is returned when nothing matches or
        // no instance exists.
        if (Instance == null) return null;
        
        foreach (Sprite sprite in Instance.CommonSprites)
        {
            if (sprite.name == spriteName) return sprite;
        }
        
        return null;
    }
    
    public static bool IsTransparent(Sprite sprite)
    {
        // Null never counts as transparent, even while TransparentSprite itself is null for lack
        // of an instance.
        return sprite != null && sprite == TransparentSprite;
    }

    protected override void Initialize()
    {
        base.Initialize();
        
        // Keeps the manager, and with it the texture counts, across scene loads.
        DontDestroyOnLoad(this);
    }

    void CreateDebugTools()
    {
        DebugMenu.Instance.SetFunction("SpriteManager_ShowTestPanel", "Display SpriteManagerPanel", () =>
        {
            Instance.ShowTestPanel();
            DebugMenu.Instance.Close();
        });
    }

    public void ShowTestPanel()
    {
    }
    
    public delegate void OnSpriteCreate();
    public delegate void OnSpriteCreateFailed();

    public static Sprite CreateSprite(string path, int size, OnSpriteCreate onSpriteCreate = null)
    {
        // The callback runs once the file is found, before decoding. LoadImage replaces the
        // initial size by size texture with the image's own dimensions, and the sprite covers the
        // whole texture with a centred pivot. A missing file returns null without calling
        // anything.
        if (File.Exists(path))
        {
            if (onSpriteCreate != null) onSpriteCreate();
            Texture2D spriteTexture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            spriteTexture.LoadImage(File.ReadAllBytes(path));
            Sprite newSprite = Sprite.Create(spriteTexture, new Rect(0, 0, spriteTexture.width, spriteTexture.height), new Vector2(0.5f, 0.5f));
            return newSprite;
        }

        return null;
    }
    
    public static Sprite CreateSprite(string path, int size, OnSpriteCreate onSpriteCreate = null, OnSpriteCreateFailed onSpriteCreateFailed = null, Sprite fallbackSprite = null)
    {
        Sprite sprite = CreateSprite(path, size, onSpriteCreate);

        // The failure callback and fallback sprite apply only when the file does not exist.
        if (sprite == null)
        {
            if (onSpriteCreateFailed != null) onSpriteCreateFailed();
            return fallbackSprite;
        }

        return sprite;
    }

    public static Sprite GetResourceSprite(string spriteResourcePath)
    {
        // Each non-null result adds one to its texture's count and should be released once through
        // ReleaseResourceSprite.
        if (Instance == null) return null;
        return Instance.LoadResourceSprite(spriteResourcePath);
    }
    
    Sprite LoadResourceSprite(string spriteResourcePath)
    {
        // An empty path returns null without touching Resources or the counts.
        if (string.IsNullOrEmpty(spriteResourcePath)) return null;
        Sprite sprite = Resources.Load<Sprite>(spriteResourcePath);
        if (sprite != null)
        {
            ResourceTextureCounter.IncreaseTextureCount(sprite.texture);
        }
        return sprite;
    }

    public static bool ReleaseResourceSprite(Sprite sprite)
    {
        // Packed sprites return false and leave their count unchanged; the second overload takes
        // the packed flag from the caller instead of the sprite.
        if (Instance == null || sprite == null || sprite.packed) return false;
        return Instance.UnloadResourceSprite(sprite);
    }
    public static bool ReleaseResourceSprite(Sprite sprite, bool packed)
    {
        if (Instance == null || packed) return false;
        return Instance.UnloadResourceSprite(sprite);
    }

    bool UnloadResourceSprite(Sprite sprite)
    {
        if (sprite == null || sprite.texture == null) return false;
        
        // A texture loaded twice has a count of 2: the first release leaves 1 and keeps it, the
        // second reaches 0 and unloads it. A texture that was never counted yields -1 and is
        // unloaded at once. The method returns true whenever a texture was present.
        int count = ResourceTextureCounter.DecreaseTextureCount(sprite.texture);

        if (count <= 0)
        {
            Resources.UnloadAsset(sprite.texture);
        }

        return true;
    }
    
    /// <summary>
    /// Maps each loaded texture to its outstanding loads; entries are removed at zero, so a missing
    /// key means the texture is not counted.
    /// </summary>
    class TextureCounter
    {
        
        private Dictionary<Texture, int> textureCounts;
        private Dictionary<Texture, int> TextureCounts { get { return textureCounts ?? (textureCounts = new Dictionary<Texture, int>()); } }

        public void IncreaseTextureCount(Texture texture)
        {
            // Null textures are not counted.
            if (texture == null) return;
            if (TextureCounts.ContainsKey(texture))
            {
                TextureCounts[texture]++;
            }
            else
            {
                TextureCounts.Add(texture, 1);
            }
        }

        public int DecreaseTextureCount(Texture texture)
        {
            if (TextureCounts.ContainsKey(texture))
            {
                TextureCounts[texture]--;
                int count = TextureCounts[texture];
                if (count <= 0)
                {
                    TextureCounts.Remove(texture);
                }
                return count;
            }

            // -1 marks a texture with no entry.
            return -1;
        }

    }
}
