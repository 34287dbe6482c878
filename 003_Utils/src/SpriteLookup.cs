using UnityEngine;
using System.Collections.Generic;

public class SpriteLookup : BetterSingleton<SpriteLookup>
{
	[SerializeField]
	Sprite[] nonResourceSprites = null;
	[SerializeField]
	Sprite transparentSprite = null;

	/// <summary>
	/// Reference count per texture loaded through LoadResourceSprite. An entry exists only while
	/// its count is above zero, and the table is created on the first load.
	/// </summary>
	private Dictionary<Texture, int> resourceSpriteTable;

	public Sprite TransparentSprite
	{
		get { return transparentSprite; }
	}
	
	public SpriteLookup() { }

	/// <summary>
	/// Returns the first inspector sprite whose name matches exactly, or null if none does.
	/// </summary>
	public Sprite GetSprite(string name)
	{
		foreach(Sprite s in nonResourceSprites)
		{
			if(s.name == name)
			{
				return s;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Each non-null sprite returned here adds one reference to its texture, so every call should
	/// be paired with ReleaseResourceSprite or the texture stays loaded.
	/// </summary>
	public static Sprite GetResourceSprite(string resource)
	{
		// used to prevent an exception when spawning sprites for furniture
		// slots. This may occur when furniture before returning to main menu
		if (SpriteLookup.Instance == null)
		{
			return null;
		}

		return BetterSingleton<SpriteLookup>.Instance.LoadResourceSprite(resource);
	}

	public static void ReleaseResourceSprite(Sprite sprite)
	{
		// used to prevent an exception when spawning sprites for furniture
		// slots. This may occur when furniture before returning to main menu
		if (SpriteLookup.Instance == null)
		{
			return;
		}
		
		// if the sprite was produced from an atlas, then do not
		// try to unload it - the sprite will not be found in the
		// resource table and the unload will fail
		if(sprite != null && !sprite.packed)
		{
			BetterSingleton<SpriteLookup>.Instance.UnloadResourceSprite(sprite);
		}
	}

	private Sprite LoadResourceSprite(string resource)
	{
		if (string.IsNullOrEmpty(resource))
		{
			return null;
		}

		Sprite sprite = Resources.Load<Sprite>(resource);

		if (sprite != null)
		{
			IncreaseTextureCounter(sprite.texture);
		}

		return sprite;
	}

	private void UnloadResourceSprite(Sprite sprite)
	{
		if(sprite == null || sprite.texture == null)
		{
			// NOTE: Requesting sprites holding Resources.All_BuiltinResources textures 
			// will cause and Unload Resources sprites error
			return;
		}

		// The texture is unloaded only when its last reference is released. An uncounted texture
		// yields -1, so it is unloaded here too.
		if (DecreaseTextureCounter(sprite.texture) <= 0)
		{
			Resources.UnloadAsset(sprite.texture);
		}
	}

	private void IncreaseTextureCounter(Texture texture)
	{
		if (texture == null)
		{
			return;
		}

		// create the table if it doesn't exist
		if (resourceSpriteTable == null)
		{
			resourceSpriteTable = new Dictionary<Texture, int>();
		}

		// if the texture isn't in the table yet, add it
		// with a reference count of one
		if(!resourceSpriteTable.ContainsKey(texture))
		{
			resourceSpriteTable.Add(texture, 1);
		}
		else
		{
			// otherwise just add one to the reference
			// count of the texture
			resourceSpriteTable[texture] += 1;
		}
	}

	private int DecreaseTextureCounter(Texture texture)
	{
		if (resourceSpriteTable != null && resourceSpriteTable.ContainsKey(texture))
		{
			// subtract one from the reference count
			resourceSpriteTable[texture] -= 1;

			int result = resourceSpriteTable[texture];

			// if there are no more references, remove the
			// texture from the table
			if (result <= 0)
			{
				resourceSpriteTable.Remove(texture);
			}

			return result;
		}

		// -1 means the texture was never counted or has already been fully released.
		return -1;
	}
}
