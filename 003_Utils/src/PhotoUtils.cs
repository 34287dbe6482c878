/*
 * Saves and lists player photos and their thumbnails as numbered PNG files in two folders under
 * Unity's persistent data path. A lazily created single instance is shared by all callers. The
 * static PhotoIndex chooses the file number for the next save.
 */
using TorvaRa;
using System.IO;

public class PhotoUtils
{
    public enum PhotoType
	{
        Photo,
        Thumbnail
	}

    private static PhotoUtils instance;
    public static PhotoUtils Instance
    {
		get
		{
            if(instance == null)
			{
                instance = new PhotoUtils();
			}

            return instance;
		}
	}

    /// <summary>
    /// SavePhoto does not advance this, so call SetPhotoIndex before each save, or the same number
    /// is overwritten.
    /// </summary>
    public static int PhotoIndex { get; set; }
    string GetTypePath(PhotoType type)
	{
		switch (type)
		{
            case PhotoType.Photo:
            {
				return "/Photos/";
            }
            case PhotoType.Thumbnail:
            {
				return "/Thumbnails/";
			}
		}

        return null;
    }

	public string[] GetFiles(PhotoType type)
	{
		string path = UnityEngine.Application.persistentDataPath + GetTypePath(type);
		// A folder that does not exist yet gives an empty list instead of an exception.
		if (!Directory.Exists(path))
		{
			return new string[0];
		}

		return Directory.GetFiles(path);
	}

	public string[] GetPhotos()
	{
        return GetFiles(PhotoType.Photo);
	}

    public string[] GetThumbnails()
	{
       return GetFiles(PhotoType.Thumbnail);
	}

	public void SetPhotoIndex()
	{
		// With photos 0 to 2 stored, the index becomes 3, so the next save writes "3.png".
		PhotoIndex = GetPhotos().Length;
	}

	/// <summary>
	/// StoredPath(2, Thumbnail) gives the persistent data path plus "/Thumbnails/2.png". The folder
	/// is created as a side effect, even when nothing is written.
	/// </summary>
	public string StoredPath(int index, PhotoType type)
    {
        string dataPath = UnityEngine.Application.persistentDataPath + GetTypePath(type);

        if (!Directory.Exists(dataPath))
        {
            Directory.CreateDirectory(dataPath);
        }

        return dataPath + $"{index}.png";
    }

    /// <summary>
    /// The thumbnail shares the photo's number, so the two files pair up by index.
    /// </summary>
    public void SavePhoto(UnityEngine.Texture2D photo, bool generateThumbnail = true, float thumbnailScale = 0.25f)
    {
		//define our photo
		byte[] photoBuffer = photo.EncodeToPNG();
		File.WriteAllBytes(StoredPath(PhotoIndex, PhotoType.Photo), photoBuffer);

		//don't generate a thumbnail if not necessary
		if (!generateThumbnail)
        {
            return;
        }

        // generate and save a thumbnail of the image
        UnityEngine.Texture2D thumbnail = photo.ResizeTexture(MKExtensions.ImageFilterMode.Average, thumbnailScale);
        byte[] thumbnailBuffer = thumbnail.EncodeToPNG();

        File.WriteAllBytes(StoredPath(PhotoIndex, PhotoType.Thumbnail), thumbnailBuffer);

        //unload
        UnityEngine.Object.Destroy(thumbnail);
        thumbnail = null;
    }
}
