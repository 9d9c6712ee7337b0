/*
 * Runs WeChat OAuth login as a chain of HTTP callbacks and reports progress and results through
 * AuthCallback. A new login starts at WXGetToken with an authorization code, which exchanges it
 * for tokens stored in WXData. A returning login starts at CheckAccessToken and reuses those
 * stored tokens. Both paths validate the token. A valid token leads to fetching user info. An
 * invalid one is refreshed first, and then user info is fetched.
 */
using UnityEngine;
using System;
using System.Collections;

public class SDKCallBack:MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it is null until a component instance has awoken, and the last one to awake
    /// wins.
    /// </summary>
    public static SDKCallBack Instance
    {
        get;
        private set;
    }

    /// <summary>
    /// The codes seen in this class are 10 (request started), 1 (failure, with null or empty
    /// content) and 0 (success, with the user-info response text).
    /// </summary>
    public Action<int, string> AuthCallback
    {
        set;
        get;
    }

    public Action ShareCallback
    {
        set;
        get;
    }

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// 分享响应
    /// </summary>
    public void OnShareAction()
    {
        if (ShareCallback != null) {
            ShareCallback();
        }
    }

    /// <summary>
    /// 获取微信令牌回调
    /// </summary>
    public void WXGetToken(string code)
    {
        WXApplyToken(code);
    }

    /// <summary>
    /// Without both a stored access token and an openid, nothing is requested and failure (1) is
    /// reported at once.
    /// </summary>
    public void CheckAccessToken()
    {
        if (!string.IsNullOrEmpty(WXData.AccessToken) && !string.IsNullOrEmpty(WXData.OpenID)) {
            WXCheckToken();
        }
        else {
            if (AuthCallback != null)
            {
                AuthCallback(1, null);
            }
        }
    }

    /// <summary>
    /// 申请AccessToken
    /// </summary>
    private void WXApplyToken(string code)
    {
        string url = WXData.GetApplyTokenURL(code);
        if (AuthCallback != null){
            // Code 10 is sent before the request goes out, so a listener gets it ahead of the
            // final 0 or 1.
            AuthCallback(10, null);
        }
        BestHTTP.HTTPRequest httpRequest = BestHTTP.HTTPManager.SendRequest(url, delegate
        (BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response) {
            if (request.State == BestHTTP.HTTPRequestStates.Finished && request.Response.IsSuccess == true){
                Hashtable context = MiniJSON.Json.Deserialize(request.Response.DataAsText) as Hashtable;
                // These values must be stored before WXCheckToken, because that method and later
                // ones build their URLs from WXData.
                WXData.RefreshToken = context["refresh_token"] as string;
                WXData.AccessToken = context["access_token"] as string;
                WXData.OpenID = context["openid"] as string;
                Debug.LogError("WXData.OpenID" + WXData.OpenID);
                WXCheckToken();
            } else {
                if (AuthCallback != null)
                {
                    AuthCallback(1, null);
                }
            }
        });
        httpRequest.EnableTimoutForStreaming = true;
    }

    /// <summary>
    /// 检查AccessToken是否有效
    /// </summary>
    private void WXCheckToken()
    {
        string url = WXData.GetCheckTokenURL();
        BestHTTP.HTTPRequest httpRequest = BestHTTP.HTTPManager.SendRequest(url, delegate
        (BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response) {
            if (request.State == BestHTTP.HTTPRequestStates.Finished && request.Response.IsSuccess == true){
                Hashtable context = MiniJSON.Json.Deserialize(request.Response.DataAsText) as Hashtable;
                // An errcode of 0 means the token is valid and user info is fetched next. Any
                // other value triggers a refresh.
                int _errorCode = (int)context["errcode"];
                if (_errorCode == 0){
                    WXGetUserInfo();
                }else{
                    WXRefreshToken();
                }
            } else {
                if (AuthCallback != null)
                {
                    AuthCallback(1, null);
                }
            }
        });
        httpRequest.EnableTimoutForStreaming = true;
    }

    /// <summary>
    /// 刷新AccessToken
    /// </summary>
    private void WXRefreshToken()
    {
        string url = WXData.GetRefreshTokenURL();
        BestHTTP.HTTPRequest httpRequest = BestHTTP.HTTPManager.SendRequest(url, delegate
        (BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response) {
            if (request.State == BestHTTP.HTTPRequestStates.Finished && request.Response.IsSuccess == true){
                Hashtable _result = null;
                int _errorCode = 0;
                // A parse failure or a missing errcode is treated as errcode 1, so it reports
                // failure instead of throwing inside the callback.
                try{
                    _result = MiniJSON.Json.Deserialize(request.Response.DataAsText) as Hashtable;
                    _errorCode = (int)_result["errcode"];
                }catch (Exception){
                    _errorCode = 1;
                }
                if (_errorCode == 0) {
                    WXData.RefreshToken = _result["refresh_token"] as string;
                    WXData.AccessToken = _result["access_token"] as string;
                    WXData.OpenID = _result["openid"] as string;
                    WXGetUserInfo();
                }
                else
                {
                    if (AuthCallback != null)
                    {
                        AuthCallback(1, null);
                    }
                }
            } else {
                if (AuthCallback != null)
                {
                    AuthCallback(1, null);
                }
            }
        });
        httpRequest.EnableTimoutForStreaming = true;
    }

    /// <summary>
    /// 获取用户信息
    /// </summary>
    private void WXGetUserInfo(){
        string url = WXData.GetUserInfoURL();
        BestHTTP.HTTPRequest httpRequest = BestHTTP.HTTPManager.SendRequest(url, delegate
        (BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response) {
            if (request.State == BestHTTP.HTTPRequestStates.Finished && request.Response.IsSuccess == true){
                string content = request.Response.DataAsText;
                if (AuthCallback != null) {
                    // A successful HTTP status with an empty body is still reported as failure
                    // (1).
                    if (string.IsNullOrEmpty(content)){
                        AuthCallback(1, content);
                    }
                    else
                    {
                        AuthCallback(0, content);
                    }
                    
                }
            } else {
                if (AuthCallback != null)
                {
                    AuthCallback(1, null);
                }
            }
        });
        httpRequest.EnableTimoutForStreaming = true;
    }
}
