using System;
using UnityEngine;

public class TexturePainter
{
    /// <summary>
    /// Whole source texture drawn exactly once, in UV units (0 to 1).
    /// </summary>
    private static Rect DEFAULT_SOURCE_RECT = new Rect(0.0f, 0.0f, 1f, 1f);

    private static Texture2D pixel;

    public TexturePainter.BrushData currentBrush;
    public Material paintingMaterial;
    private bool needToDestroyRenderTexture;

    /// <summary>
    /// Prepares TexturePainter to paint with an existing RenderTexture
    /// </summary>
    public TexturePainter(RenderTexture fromRenderTexture)
    {
        // The caller keeps ownership of this texture, so Destroy leaves it alive and assigned. The
        // resolution is read from it once, here.
        this.PaintedTexture = fromRenderTexture;
        this.TextureResolution = new Vector2Int(this.PaintedTexture.width, this.PaintedTexture.height);
        this.currentBrush = new TexturePainter.BrushData()
        {
            size = 1f,
            colour = Color.white,
            texture = TexturePainter.Pixel,
            rotation = 0.0f
        };
        this.needToDestroyRenderTexture = false;
    }

    /// <summary>
    /// Prepares TexturePainter to paint with an optionally initialised and provided RenderTexture
    /// </summary>
    /// <param name="renderTextureResolution">x, y values must be positive and non-zero</param>
    /// <param name="initialClearColour">Initial colour of texture. Use Color.clear for an empty texture.</param>
    public TexturePainter(Vector2Int renderTextureResolution, Color initialClearColour, RenderTextureFormat format = RenderTextureFormat.Default)
    {
        // Zero or negative sizes are rejected before any RenderTexture is created.
        if (renderTextureResolution.x <= 0 || renderTextureResolution.y <= 0)
        {
            throw new ArgumentException("RenderTextureResolution must be positive, non-zero values.");
        }

        this.TextureResolution = renderTextureResolution;
        this.currentBrush = new TexturePainter.BrushData()
        {
            size = 1f,
            colour = Color.white,
            texture = TexturePainter.Pixel,
            rotation = 0.0f
        };

        this.PaintedTexture = new RenderTexture(this.TextureResolution.x, this.TextureResolution.y, 0, format);
        this.PaintedTexture.name = "TexturePainter_Texture";
        // Must run after PaintedTexture and TextureResolution are set, because painting reads
        // both.
        this.ClearTexture(initialClearColour);
        this.needToDestroyRenderTexture = true;
    }

    /// <summary>
    /// Texture that is painted to by TexturePainter
    /// </summary>
    public RenderTexture PaintedTexture { get; private set; }

    public Vector2Int TextureResolution { get; private set; }

    /// <summary>
    /// Shared 1x1 white texture used as the default brush and as the clear fill. It is created on
    /// first use, and again if Unity has destroyed it. Destroy never frees it.
    /// </summary>
    private static Texture2D Pixel
    {
        get
        {
            if ((UnityEngine.Object)TexturePainter.pixel == (UnityEngine.Object)null)
            {
                TexturePainter.pixel = new Texture2D(1, 1);
                TexturePainter.pixel.name = "TexturePainter_ClearTexture_pixel";
                TexturePainter.pixel.SetPixel(0, 0, Color.white);
                TexturePainter.pixel.Apply();
            }
            return TexturePainter.pixel;
        }
    }

    /// <summary>
    /// Call this method to me sure there is no memory leak. Especially when creating and destroying TexturePainter often.
    /// </summary>
    public void Destroy()
    {
        // Frees only a RenderTexture this class created. After that, every paint call logs an
        // error instead of drawing.
        if (this.needToDestroyRenderTexture)
        {
            RenderTexture.Destroy(this.PaintedTexture);
            this.PaintedTexture = null;
        }
    }

    /// <summary>
    /// Paint with current brush
    /// </summary>
    /// <param name="position">Where to paint</param>
    public void PaintBrush(Vector2 position)
    {
        // Uses currentBrush as it is at call time. A null brush texture logs an error and paints
        // nothing.
        this.ApplyPaintTexture(this.currentBrush.texture, position, this.currentBrush.size, this.currentBrush.rotation, this.currentBrush.colour, TexturePainter.DEFAULT_SOURCE_RECT);
    }

    /// <summary>
    /// Paint with supplied brush
    /// </summary>
    /// <param name="brush">Brush parameters</param>
    /// <param name="position">Where to paint</param>
    public void PaintBrush(TexturePainter.BrushData brush, Vector2 position)
    {
        this.ApplyPaintTexture(brush.texture, position, brush.size, brush.rotation, brush.colour, TexturePainter.DEFAULT_SOURCE_RECT);
    }

    /// <summary>
    /// Paints a texture with the supplied rotation and colour
    /// NOTE: Because of how RenderTexture works, Red and Green colour channels will look different than what are rendered will look... see RemapColour for a remapping function that somewhat accounts for this.
    /// </summary>
    public void PaintTexture(Texture texture, Vector2 position, Color colour, float size, float rotation = 0f)
    {
        this.ApplyPaintTexture(texture, position, size, rotation, colour, TexturePainter.DEFAULT_SOURCE_RECT);
    }

    /// <summary>
    /// Fills texture with supplied texture
    /// </summary>
    /// <param name="texture">texture to use</param>
    /// <param name="tiling">the amount of times the texture will be tiled in the filled texture</param>
    /// <param name="colour">colour to paint with</param>
    /// <param name="rotation">rotation to paint with</param>
    public void FillTiling(Texture texture, Vector2 tiling, Color colour, float rotation = 0f)
    {
        // A source rect larger than 1 repeats the texture across the fill. For example, tiling (3,
        // 2) gives 3 copies across and 2 down when the texture's wrap mode repeats.
        Rect sourceRect = new Rect(0f, 0f, tiling.x, tiling.y);
        float a = (float)Mathf.Max(this.TextureResolution.x, this.TextureResolution.y);
        // Converts the rotation to radians and folds it into 0 to 90 degrees. The fill square is
        // then grown so its rotated copy still covers the texture. Example: 512x512 at 45 degrees
        // gives 512 * (0.707 + 0.707), about 724.
        float num1 = Mathf.Repeat(0.017453292f * rotation, 1.5707964f);
        float num2 = a * (Mathf.Cos(num1) + Mathf.Sin(num1));
        this.ApplyPaintTexture(texture, (Vector2)this.TextureResolution * 0.5f, num2, rotation, colour, sourceRect);
    }

    /// <summary>
    /// Paint with a solid colour
    /// </summary>
    /// <param name="clearColour">Colour to clear with</param>
    public void ClearTexture(Color clearColour)
    {
        // The white pixel is centred and stretched to the larger dimension, so it covers the whole
        // texture. RemapColour is applied to it like any other paint.
        this.ApplyPaintTexture(TexturePainter.Pixel, (Vector2)this.TextureResolution * 0.5f, (float)Mathf.Max(this.TextureResolution.x, this.TextureResolution.y), 0.0f, clearColour, TexturePainter.DEFAULT_SOURCE_RECT);
    }

    /// <summary>
    /// Creates a static 2D texture using the prepared RenderTexture
    /// Produces more predictable results for some exports
    /// </summary>
    public Texture2D BakeToTexture2D(TextureFormat format, string name = null)
    {
        // Has no mipmaps. The caller owns the returned texture and must destroy it.
        Texture2D tex2d = new Texture2D(this.PaintedTexture.width, this.PaintedTexture.height, format, false);
        tex2d.name = name ?? this.PaintedTexture.name + "_Tex2D";
        // ReadPixels reads from the active RenderTexture, so this one is swapped in and the
        // previous one is restored afterwards.
        RenderTexture active = RenderTexture.active;
        RenderTexture.active = this.PaintedTexture;
        tex2d.ReadPixels(new Rect(0f, 0f, (float)this.PaintedTexture.width, (float)this.PaintedTexture.height), 0, 0);
        tex2d.Apply();
        RenderTexture.active = active;
        return tex2d;
    }

    /// <summary>
    /// Applies a texture to the PaintedTexture
    /// </summary>
    /// <param name="texture">Texture to paint with</param>
    /// <param name="position">Where it should be painted</param>
    /// <param name="size">How big it should be</param>
    /// <param name="rotation">How much rotation to apply</param>
    /// <param name="colour">Colour to paint the texture with. White means texture will paint as-is.</param>
    /// <param name="sourceRect">Source rect determines how the texture will wrap</param>
    private void ApplyPaintTexture(Texture texture, Vector2 position, float size, float rotation, Color colour, Rect sourceRect)
    {
        if (this.PaintedTexture == null)
        {
            Debug.LogError((object)"Attempting to use TexturePainter after Destroy called, you need to create a new TexturePainter if you've called destroy on this one.");
        }
        else if (texture == null)
        {
            Debug.LogError((object)"Unable to paint with null texture, either make sure to supply a texture directly, or if using brushData ensure brushTexture is set.");
        }
        else
        {
            // Saves and restores the active target and the GL matrix, so drawing here leaves other
            // rendering unchanged.
            RenderTexture active = RenderTexture.active;
            RenderTexture.active = this.PaintedTexture;
            GL.PushMatrix();
            GL.LoadPixelMatrix(0.0f, (float)this.TextureResolution.x, (float)this.TextureResolution.y, 0.0f);
            // Y is mirrored as height - y before translating. Rotation is in degrees about Z,
            // around the brush centre.
            GL.MultMatrix(Matrix4x4.TRS(new Vector3(position.x, (float)this.TextureResolution.y - position.y, 0.0f), Quaternion.Euler(0.0f, 0.0f, rotation), Vector3.one));
            Vector3 v3 = this.CorrectBrushSizeForBrushAspect(texture, size);
            // The rect is centred on the origin, so the brush lands centred on position and
            // rotates about its own centre.
            Rect rect = new Rect(v3.x * -0.5f, v3.y * -0.5f, v3.x, v3.y);
            Graphics.DrawTexture(rect, texture, sourceRect, 0, 0, 0, 0, this.RemapColour(colour), this.paintingMaterial);
            GL.PopMatrix();
            RenderTexture.active = active;
        }
    }

    /// <summary>
    /// The brush's longest side equals size and the other side keeps the texture's aspect. Example:
    /// a 200x100 texture at size 10 gives 10 x 5. Square textures get size x size.
    /// </summary>
    private Vector3 CorrectBrushSizeForBrushAspect(Texture texture, float size)
    {
        if (texture.width > texture.height)
            return new Vector3(size, size * (1f / ((float)texture.width / (float)texture.height)), 0.0f);
        else
            return new Vector3(size * (1f / ((float)texture.height / (float)texture.width)), size, 0.0f);
    }

    /// <summary>
    /// Applies necessary RenderTexture remapping where RGB are 0-1, 0-0.5, 0.5-1.0
    /// i.e. turns 0.5 full brights into greyish bright colours.
    /// </summary>
    private Color RemapColour(Color colour)
    {
        // Graphics.DrawTexture treats 0.5 as the neutral tint, so halving RGB lets white paint the
        // texture unchanged. Alpha passes through as is. Example: (1, 0.5, 0, 1) becomes (0.5,
        // 0.25, 0, 1).
        return new Color(colour.r * 0.5f, colour.g * 0.5f, colour.b * 0.5f, colour.a);
    }

    [Serializable]
    public struct BrushData
    {
        public Texture texture;
        public float size;
        public float rotation;
        public Color colour;
    }
}
