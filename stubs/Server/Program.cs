// Stand-in for the servers the game talks to, on this machine: the config and download server
// (files from a folder; a bundle <dir>/<version>.zip is the folder <dir>/<version> zipped), the
// voice server (multipart upload, then download by name under /voice/) and the four WeChat API
// endpoints, which answer from the request and the tokens they have issued.
using System.Collections.Concurrent;
using System.IO.Compression;

// Tokens live only in memory for the life of the process, and uploaded voice files land under the
// same root that the catch-all route serves.
StubServer.Start(args[0], args.Length > 1 ? args[1] : "http://127.0.0.1:6789").WaitForShutdown();

public static class StubServer
{
    public static WebApplication Start(string root, string url)
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        WebApplication app = builder.Build();
        root = Path.GetFullPath(root);
        ConcurrentDictionary<string, (string openid, DateTime expires)> accessTokens = new();
        ConcurrentDictionary<string, string> refreshTokens = new();

        IResult Issue(string openid)
        {
            string access = Guid.NewGuid().ToString("N"), refresh = Guid.NewGuid().ToString("N");
            accessTokens[access] = (openid, DateTime.UtcNow.AddSeconds(7200));
            refreshTokens[refresh] = openid;
            return Results.Json(new { errcode = 0, access_token = access, expires_in = 7200, refresh_token = refresh, openid, scope = "snsapi_userinfo" });
        }

        bool Valid(string token, string openid)
        {
            return token != null && accessTokens.TryGetValue(token, out var t) && t.openid == openid && t.expires > DateTime.UtcNow;
        }

        IResult Error(int code, string message)
        {
            return Results.Json(new { errcode = code, errmsg = message });
        }

        // Any non-empty code is accepted repeatedly and always yields the same openid, with no
        // appid or secret checked, whereas WeChat requires both and takes each code only once.
        app.MapGet("/sns/oauth2/access_token", (string code) =>
            string.IsNullOrEmpty(code) ? Error(40029, "invalid code") : Issue("o" + Convert.ToHexString(System.Text.Encoding.UTF8.GetBytes(code)).ToLowerInvariant()));
        app.MapGet("/sns/oauth2/refresh_token", (string refresh_token) =>
            refresh_token != null && refreshTokens.TryRemove(refresh_token, out string openid) ? Issue(openid) : Error(40030, "invalid refresh_token"));
        app.MapGet("/sns/auth", (string access_token, string openid) =>
            Valid(access_token, openid) ? Error(0, "ok") : Error(40001, "invalid credential, access_token is invalid or not latest"));
        app.MapGet("/sns/userinfo", (string access_token, string openid) =>
            Valid(access_token, openid) ? Results.Json(new { openid, nickname = "user_" + openid[^6..], sex = 0, headimgurl = "" }) : Error(40001, "invalid credential"));

        app.MapPost("/voice/upload", async (HttpRequest request) =>
        {
            IFormCollection form = await request.ReadFormAsync();
            IFormFile post = form.Files["post"];
            string name = Path.GetFileName(form["name"].ToString());
            if (post == null || name == "")
            {
                return Results.BadRequest();
            }
            Directory.CreateDirectory(Path.Combine(root, "voice"));
            using (FileStream file = File.Create(Path.Combine(root, "voice", name)))
            {
                await post.CopyToAsync(file);
            }
            return Results.Text(name);
        });

        app.MapGet("/{**path}", (string path) =>
        {
            string file = Path.Combine(root, path ?? "");
            if (File.Exists(file))
            {
                return Results.File(file, "application/octet-stream");
            }
            string dir = Path.ChangeExtension(file, null);
            if (file.EndsWith(".zip") && Directory.Exists(dir))
            {
                MemoryStream zip = new MemoryStream();
                ZipFile.CreateFromDirectory(dir, zip);
                return Results.Bytes(zip.ToArray(), "application/zip");
            }
            return Results.NotFound();
        });

        app.Start();
        return app;
    }
}
