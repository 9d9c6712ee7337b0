/// <summary>
/// Holds the app's WeChat credentials and the current user's access token, refresh token and
/// openid, and builds the WeChat OAuth API request URLs from them. The static properties are plain
/// setters and getters that SDKCallBack fills after the token exchange or refresh. The URL builders
/// read whatever values are stored at the moment they are called, so tokens must be set before
/// calling the check, refresh or user-info builders. Values are inserted into the URLs without
/// escaping, and ApiBase can be reassigned to point at another host.
/// </summary>
public static class WXData
{
    private const string _appId = "YOUR_WX_APP_ID";
    private const string _appSecret = "YOUR_WX_APP_SECRET";
    private static string _accessToken;
    private static string _refreshToken;
    private static string _openid;
    public static string ApiBase = "https://api.weixin.qq.com";

    /// <summary>
    /// 获得申请令牌url连接
    /// </summary>
    public static string GetApplyTokenURL(string code)
    {
        return ApiBase + string.Format("/sns/oauth2/access_token?appid={0}&secret={1}&code={2}&grant_type=authorization_code", _appId, _appSecret, code);
    }

    /// <summary>
    /// 获得检查令牌URL连接
    /// </summary>
    public static string GetCheckTokenURL()
    {
        return ApiBase + string.Format("/sns/auth?access_token={0}&openid={1}", _accessToken, _openid);
    }

    /// <summary>
    /// 刷新令牌URL连接
    /// </summary>
    public static string GetRefreshTokenURL()
    {
        return ApiBase + string.Format("/sns/oauth2/refresh_token?appid={0}&grant_type=refresh_token&refresh_token={1}", _appId, _refreshToken);
    }

    /// <summary>
    /// 获得用户信息URL连接
    /// </summary>
    public static string GetUserInfoURL()
    {
        return ApiBase + string.Format("/sns/userinfo?access_token={0}&openid={1}", _accessToken, _openid);
    }

    public static string RefreshToken
    {
        set
        {
            _refreshToken = value;
        }
        get
        {
            return _refreshToken;
        }
    }

    public static string AccessToken
    {
        set
        {
            _accessToken = value;
        }
        get
        {
            return _accessToken;
        }
    }
    public static string OpenID
    {
        set
        {
            _openid = value;
        }
        get
        {
            return _openid;
        }
    }
}
