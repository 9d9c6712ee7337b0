/*
 * Downloads a QR-code image for a user, composes images onto one another, and saves each result as
 * a full JPEG plus a thumbnail whose longest side is 240 pixels. Take starts a coroutine on
 * GameApplication.Instance. That coroutine either reuses files already saved for the uid or
 * deletes them and calls downloadPicture. downloadPicture reports back to Lua through the callback
 * with 1 for success or 0 for failure, then disposes the callback. ScaleTexture is the shared
 * bilinear resizer used for both thumbnail paths.
 */
using LuaInterface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using ZXing;
using ZXing.QrCode;
using ZXing.Common;

public static class QRCodePicture {

    /// <summary>
    /// Returns at once; the result arrives later through callback, which is called exactly once
    /// with 1 or 0 and then disposed.
    /// </summary>
    public static void Take(string url, string nick, string uid, LuaFunction callback, bool noRefresh=false) {

        GameApplication.Instance.StartCoroutine (_QRCodeShare (url, nick, uid, callback, noRefresh));
    }

    private static IEnumerator _QRCodeShare(string url, string nick, string uid, LuaFunction callback, bool noRefresh=false) {
        // Both file names are keyed only by uid, so two calls for the same uid read and overwrite
        // the same pair of files.
        string picture =  Application.persistentDataPath + "/qrcode" + uid + ".jpg";
        string thumbImage =  Application.persistentDataPath + "/qrcode" + uid + "_thumb.jpg";
        // The nick is UTF-8 encoded, then Base64 encoded, then escaped, because Base64 output can
        // contain '+', '/' and '=', which would otherwise break the query string. For example, "A"
        // becomes "QQ==" and then "QQ%3D%3D". The uid is appended without escaping.
        string url2 = url + "?nick=" + Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(nick))) + "&uid=" + uid;

        // Cached files are reused only when both exist. The one-frame yield keeps the callback
        // asynchronous even in this case.
        if (noRefresh && File.Exists(picture) && File.Exists(thumbImage)) {
            yield return null;
            callback.Call<int>(1);
            callback.Dispose();
        } else {
            // Deleting first means a failed download leaves no stale pair behind for a later
            // noRefresh call to pick up.
            if(File.Exists(picture)){
                File.Delete(picture);
            }
            if(File.Exists(thumbImage)){
                File.Delete(thumbImage);
            }
            downloadPicture (picture, thumbImage, url2, callback);
            yield return null;
        }
    }

    private static void downloadPicture (string picture, string thumbImage, string url, LuaFunction callback) {
        BestHTTP.HTTPManager.SendRequest(url, delegate(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
        {
            if (request.State == BestHTTP.HTTPRequestStates.Finished && request.Response.IsSuccess == true)
            {
                byte[] _data = request.Response.Data;
                // The 100x100 size is only a starting size, because LoadImage replaces it with the
                // decoded image's own dimensions.
                Texture2D _texture = new Texture2D(100, 100);
                _texture.LoadImage(_data);
                int _max = Math.Max(_texture.width, _texture.height);
                int _min = Math.Min(_texture.width, _texture.height);
                // The longer side becomes 240 and the shorter side scales with it. For example,
                // 600x400 gives max 600 and min 400, so the thumbnail is 240 by 240*400/600 = 160.
                // A square image gives 240x240.
                float twidth = _texture.width == _max ? 240f : 240f * _min / _max;
                float theight = _texture.height == _max ? 240f : 240f * _min / _max;
                Texture2D _thumbTexture = ScaleTexture (_texture, (int)twidth, (int)theight);
                // The full image is re-encoded at JPEG quality 80 and the thumbnail at 60, so the
                // saved picture is never the raw downloaded bytes.
                byte[] _bytes = _texture.EncodeToJPG (80);
                byte[] _thumbBytes = _thumbTexture.EncodeToJPG (60);
                File.WriteAllBytes (picture, _bytes);
                File.WriteAllBytes (thumbImage, _thumbBytes);
                UnityEngine.Object.Destroy (_texture);
                UnityEngine.Object.Destroy (_thumbTexture);
                callback.Call<int>(1);
                callback.Dispose();
            }else{
                callback.Call<int>(0);
                callback.Dispose();
            }
        });
    }

    /// <summary>
    /// Samples the source at normalized coordinates j/width and i/height, so any source size maps
    /// onto the target grid, and Apply uploads the pixels before the texture is encoded.
    /// </summary>
    private static Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight) {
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

    public static Texture2D GenerateQRcode(string str, int width, int height) {
        MultiFormatWriter writer = new MultiFormatWriter ();
        // UTF-8 allows non-ASCII text to be encoded, and a margin of 0 lets the code fill the
        // whole texture with no quiet zone.
        Dictionary<EncodeHintType, object> hints = new Dictionary<EncodeHintType, object>{ 
            { EncodeHintType.CHARACTER_SET, "UTF-8" },
            { EncodeHintType.MARGIN, 0 }
        };
        BitMatrix bitMatrix = writer.encode (str, BarcodeFormat.QR_CODE, width, height, hints);
        Texture2D tex = new Texture2D (width, height, TextureFormat.RGB24, false);
        for (int i = 0; i < height; ++i) {
            for (int j = 0; j < width; ++j) {
                // Set bits become black and clear bits white; RGB24 has no alpha channel.
                if (bitMatrix [i, j]) {
                    tex.SetPixel(j, i, Color.black);
                }else{
                    tex.SetPixel(j, i, Color.white);
                }
            }
        }
        tex.Apply();
        return tex;
    }

    public static void CombanitePicture(Texture2D tex1, Texture2D tex2, int posx, int posy, string filename) {
        int width = tex2.width;
        int height = tex2.height;
        // The output always takes tex1's size and format. tex1 is copied first, so that tex2
        // overwrites it in the overlay region.
        Texture2D newTex = new Texture2D (tex1.width, tex1.height, TextureFormat.RGB24, false);
        for (int i = 0; i < tex1.height; ++i) {
            for (int j = 0; j < tex1.width; j++) {
                newTex.SetPixel(j, i, tex1.GetPixel(j, i));
            }
        }
        // tex2 is pasted with its bottom-left corner at (posx, posy), in Unity's bottom-left pixel
        // origin.
        for (int i = posy; i < posy + height; ++i) {
            for (int j = posx; j < posx + width; j++) {
                newTex.SetPixel(j, i, tex2.GetPixel(j - posx, i - posy));
            }
        }
        newTex.Apply();
        byte[] bytes = newTex.EncodeToJPG();
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, filename), bytes);

        int _max = Math.Max(newTex.width, newTex.height);
        int _min = Math.Min(newTex.width, newTex.height);
        float twidth = newTex.width == _max ? 240f : 240f * _min / _max;
        float theight = newTex.height == _max ? 240f : 240f * _min / _max;
        Texture2D _thumbTexture = ScaleTexture (newTex, (int)twidth, (int)theight);
        byte[] _thumbBytes = _thumbTexture.EncodeToJPG (60);
        // The thumbnail name inserts "_thumb" before the extension, so "share.jpg" becomes
        // "share_thumb.jpg" in the same folder.
        File.WriteAllBytes (Application.persistentDataPath + "/" + Path.GetFileNameWithoutExtension(filename) + "_thumb" + Path.GetExtension(filename), _thumbBytes);
        UnityEngine.Object.Destroy (newTex);
        UnityEngine.Object.Destroy (_thumbTexture);
    }

    /// <summary>
    /// Builds the QR pixels through ZXing's BarcodeWriter instead of a BitMatrix, returning the
    /// colours directly at the requested size.
    /// </summary>
    private static Color32[] Encode(string textForEncoding, int width, int height){
        var writer = new BarcodeWriter{
            Format = BarcodeFormat.QR_CODE,
            Options = new QrCodeEncodingOptions{
                Height = height,
                Width = width
            }
        };
        return writer.Write (textForEncoding);
    }
}
