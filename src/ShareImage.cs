using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Singleton that shares a screenshot of the current screen with a text through the phone's
/// share sheet.
/// </summary>
public class ShareImage : Singleton<ShareImage>
{
    private bool isProcessing = false;

    public void shareImage(string text)
    {
        // One share at a time: a second tap while the screenshot is taken is ignored.
        if (!isProcessing)
        {
            StartCoroutine(ShareScreenshot(text));
        }
    }

    private IEnumerator ShareScreenshot(string text)
    {
        isProcessing = true;

        // The screenshot is taken once the frame has been drawn.
        yield return new WaitForEndOfFrame();

        try
        {
            Texture2D screenImage = ScreenCapture.CaptureScreenshotAsTexture();
            string filePath = Path.Combine(Application.persistentDataPath, "Screenshot.png");
            File.WriteAllBytes(filePath, screenImage.EncodeToPNG());

            new NativeShare().AddFile(filePath).SetText(text).Share();
        }
        finally
        {
            isProcessing = false;
        }
    }
}
