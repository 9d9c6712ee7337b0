/*
 * Downloads one bundle's zip from PackUrl, replaces the bundle's folder under
 * ResourcesManager.PACK_PATH with the archive's contents, and records the server version there.
 * Callers poll Done, Progress and TextTip while the download runs. The local version comes from
 * the bundle's version.txt when that file exists, else from the constructor argument. When the
 * download fails, the tip callback gets a message and LoadAsset itself as the retry action.
 */
using System;
using System.IO;
using System.IO.Compression;
using BestHTTP;
using taurus.unity;

/// <summary>
/// Brings one bundle up to the server's version: PackUrl/<path><version>.zip unpacked under
/// PACK_PATH/<path>, with its own version.txt.
/// </summary>
public class Hotupdate
{
	public static string PackUrl;

	public string AssetName;
	public bool HideDetail;
	public bool Done { get; private set; }
	public float Progress { get; private set; }
	public string TextTip { get; private set; }

	private string _path;
	private Version _local_version;
	private Version _server_version;
	private Action<string, Action> _tip_callback;

	public Hotupdate(string path, Version localVersion, Version serverVersion)
	{
		_path = path;
		// A version.txt left by an earlier download outranks the version passed in.
		_local_version = GetLocalVersion(path) ?? localVersion;
		_server_version = serverVersion;
	}

	public static Version GetLocalVersion(string path)
	{
		string ver_path = ResourcesManager.PACK_PATH + path + "version.txt";
		if (!File.Exists(ver_path))
		{
			return null;
		}
		return new Version(File.ReadAllText(ver_path));
	}

	public void SetTipCallback(Action<string, Action> callback)
	{
		_tip_callback = callback;
	}

	public void LoadAsset()
	{
		// ContainAll is taken as it stands: a download starts only when it is true. Otherwise Done
		// and Progress are set at once and nothing is fetched.
		if (!_local_version.ContainAll(_server_version))
		{
			Progress = 1;
			Done = true;
			return;
		}
		Progress = 0;
		TextTip = "正在下载资源...";
		// With _path "ui/" and a server version that prints as V, the URL is PackUrl/ui/V.zip.
		// _path needs its trailing separator because the folder and version.txt are joined to it
		// without one.
		string url = string.Format("{0}/{1}{2}.zip", PackUrl, _path, _server_version.ToString());
		HTTPRequest request = HTTPManager.SendRequest(url, (req, resp) =>
		{
			if (req.State == HTTPRequestStates.Finished && resp.IsSuccess)
			{
				string dir = ResourcesManager.PACK_PATH + _path;
				if (Directory.Exists(dir))
				{
					// The old folder goes first so that files dropped from the new archive do not
					// linger. It also has to go because ExtractToDirectory throws when a file it
					// extracts already exists.
					Directory.Delete(dir, true);
				}
				using (ZipArchive zip = new ZipArchive(new MemoryStream(resp.Data)))
				{
					zip.ExtractToDirectory(dir);
				}
				// If extraction throws, the old version.txt has already been deleted with the
				// folder, so a later Hotupdate falls back to its constructor's version.
				File.WriteAllText(dir + "version.txt", _server_version.ToString());
				_local_version = _server_version;
				Progress = 1;
				Done = true;
			}
			else if (_tip_callback != null)
			{
				// With no tip callback set, a failure leaves Done false and nothing retries.
				_tip_callback(AssetName + "资源下载失败，请检查您的网络设置!", LoadAsset);
			}
		});
		request.OnProgress = (req, downloaded, length) =>
		{
			Progress = (float)downloaded / length;
			// Sizes use integer division: 1536 bytes show as 1KB.
			TextTip = HideDetail ? "正在下载资源..." : string.Format("正在下载资源({0}KB/{1}KB)", downloaded / 1024, length / 1024);
		};
	}
}
