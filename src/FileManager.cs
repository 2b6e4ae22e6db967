using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The image cache: category, reward and venue PNGs kept under Application.persistentDataPath, in
/// the folders Categories, Rewards and Venues, one file per name or id.
/// </summary>
public static class FileManager
{
    private const string CategoryFolder = "Categories";
    private const string RewardFolder = "Rewards";
    private const string VenueFolder = "Venues";

    #region Categories

    public static bool CategoryImageExists(string category)
    {
        return ImageExists(CategoryFolder, category);
    }

    public static void SaveCategoryImage(string category, byte[] bytes)
    {
        SaveImage(CategoryFolder, category, bytes);
    }

    public static Texture2D LoadCategoryPNG(string category)
    {
        return LoadPNG(CategoryFolder, category);
    }

    #endregion

    #region Rewards

    public static bool RewardImageExists(string rewardId)
    {
        return ImageExists(RewardFolder, rewardId);
    }

    public static void SaveRewardImage(string rewardId, byte[] bytes)
    {
        SaveImage(RewardFolder, rewardId, bytes);
    }

    public static Texture2D LoadRewardPNG(string rewardId)
    {
        return LoadPNG(RewardFolder, rewardId);
    }

    #endregion

    #region Venues

    public static bool VenueImageExists(string venueId)
    {
        return ImageExists(VenueFolder, venueId);
    }

    public static void SaveVenueImage(string venueId, byte[] bytes)
    {
        SaveImage(VenueFolder, venueId, bytes);
    }

    public static Texture2D LoadVenuePNG(string venueId)
    {
        return LoadPNG(VenueFolder, venueId);
    }

    #endregion

    /// <summary>
    /// Characters a file name cannot hold (such as "/") become "_".
    /// </summary>
    private static string GetImagePath(string folder, string name)
    {
        foreach (char c in Path.GetInvalidFileNameChars())
        {
            name = name.Replace(c, '_');
        }
        return Path.Combine(Application.persistentDataPath, folder, string.Format("{0}.png", name));
    }

    private static bool ImageExists(string folder, string name)
    {
        return !string.IsNullOrEmpty(name) && File.Exists(GetImagePath(folder, name));
    }

    /// <summary>
    /// A failed write is only logged: the image is then downloaded again next time.
    /// </summary>
    private static void SaveImage(string folder, string name, byte[] bytes)
    {
        if (string.IsNullOrEmpty(name) || bytes == null)
        {
            return;
        }
        try
        {
            string path = GetImagePath(folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }
        catch (Exception ex)
        {
            Debug.Log("Image cache: " + ex.Message);
        }
    }

    /// <summary>
    /// Null when the file is missing, cannot be read or is not an image.
    /// </summary>
    private static Texture2D LoadPNG(string folder, string name)
    {
        if (!ImageExists(folder, name))
        {
            return null;
        }
        try
        {
            byte[] bytes = File.ReadAllBytes(GetImagePath(folder, name));
            // LoadImage resizes the texture to the decoded image.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            if (!texture.LoadImage(bytes))
            {
                return null;
            }
            return texture;
        }
        catch (Exception ex)
        {
            Debug.Log("Image cache: " + ex.Message);
            return null;
        }
    }
}
