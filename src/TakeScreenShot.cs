/*
 * Captures the current screen into a JPEG file and a thumbnail under persistentDataPath, then
 * calls the Lua callback once without arguments. Take removes the previous screenshot and starts
 * the CheckFile coroutine. CheckFile waits for the end of a frame so the rendered image is
 * complete before it reads pixels. The textures and the thumbnail size are held in static fields
 * for the length of one capture.
 */
using LuaInterface;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public static class TakeScreenShot {
    private static string  screenshotpath;
    private static string thumbpath;
    private static Texture2D screenShot;
    private static Texture2D thumb;
    private static int w;
    private static int h;

    /// <summary>
    /// Both paths are fixed, so each capture overwrites the previous one.
    /// </summary>
    static TakeScreenShot() {
        screenshotpath = Application.persistentDataPath + "/screenshot.jpg";
        thumbpath = Application.persistentDataPath + "/screenshot_thumb.jpg";
    }

    public static void Take(LuaFunction callback) {
        if (FileExist(screenshotpath)) {
            File.Delete(screenshotpath);
        }
        if(FileExist(screenshotpath)) {
            File.Delete(screenshotpath);
        }
        GameApplication.Instance.StartCoroutine(CheckFile(callback));
    }

    static IEnumerator CheckFile(LuaFunction callback){
        // While both files exist, it waits a frame and starts a fresh copy of itself, so the
        // capture is deferred until one file is gone.
        if(FileExist(screenshotpath) && FileExist(thumbpath)){
            yield return new WaitForEndOfFrame ();
            GameApplication.Instance.StartCoroutine(CheckFile(callback));
        }else{
            // ReadPixels must run after the frame has finished rendering, which is why it waits
            // for WaitForEndOfFrame.
            yield return new WaitForEndOfFrame ();
            screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            Rect rect = new Rect(0, 0, Screen.width, Screen.height);
            screenShot.ReadPixels(rect, 0, 0, false);
            screenShot.Apply();
            // The thumbnail width is 240 in LandscapeLeft and 134 otherwise, with the height
            // keeping the screen's aspect. For example, a 1920x1080 screen in landscape gives
            // 240x135.
            if(Screen.orientation == ScreenOrientation.LandscapeLeft){
                w = 240;
                h = (int)((240f * Screen.height)/Screen.width);
            }else{
                w = 134;
                h = (int)((134f * Screen.height)/Screen.width);
            }
            thumb = ScaleTexture (screenShot, w, h);
            byte[] bytes = screenShot.EncodeToJPG (80);
            byte[] thumbBytes = thumb.EncodeToJPG (60);
            File.WriteAllBytes(screenshotpath, bytes);
            File.WriteAllBytes(thumbpath, thumbBytes);
            Object.Destroy(screenShot);
            Object.Destroy(thumb);
            if(callback != null) {
                callback.Call();
                callback.Dispose();
            }
        }
    }

    static Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight) {
        Texture2D result = new Texture2D (targetWidth, targetHeight, source.format, false);
        for (int i = 0; i < result.height; ++i) {
            for (int j = 0; j < result.width; ++j) {
                Color newColor = source.GetPixelBilinear ((float)j / result.width, (float)i / result.height);
                result.SetPixel (j, i, newColor);
            }
        }
        result.Apply ();
        return result;
    }

    private static bool FileExist(string path) {
        return File.Exists (path);
    }
}
