/*
 * Fetches the procedure and session catalogs from a server, caches them in a PlayerPrefs store,
 * and builds a carousel of buttons from them. A chosen procedure's asset bundle is then loaded
 * from disk or downloaded, and its text is handed to UIController and CoreController. Start reads
 * the server URL and hides the panels, then Initialize launches the JSON downloads and a populate
 * coroutine that waits until _pendingDownloads reaches zero. _local, set by DownloadJson, decides
 * whether the remote or the cached local list is shown. In training mode, StartSession,
 * PlaySessionProcedure and Reset step through a session's procedures one by one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;
using System;
using System.IO;
using Mirora.R3D.Common;
using Mirora.R3D.Common.Repositories;
using static Mirora.R3D.Common.Repositories.FileSystem.FileSystemRepositoryManager;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using System.Linq;

/// <summary>
/// Must sit on the same GameObject as CoreController and UIController, because Start fetches both
/// with GetComponent and later code uses them without null checks.
/// </summary>
public class AssetBundleController : MonoBehaviour {

	/// <summary>
	/// File names are appended to this by plain concatenation, so it must end with a path
	/// separator; the first line of ARConfig.txt overrides the Inspector value in Start.
	/// </summary>
	public string serverURL;

	public GameObject loadingJSON;
	public GameObject downloadProgress;
	public GameObject exitPopup;
	public GameObject noInternetPopup;
	public GameObject carousel;
	public GameObject noInternetButton;

	/// <summary>
	/// Unloaded with Unload(false) before the next bundle is loaded and in OnDestroy, so objects
	/// already created from it stay in the scene.
	/// </summary>
	public AssetBundle currentBundle;
	/// <summary>
	/// Holds the text of the last TextAsset enumerated from currentBundle; with several text
	/// assets, earlier ones are overwritten.
	/// </summary>
	public string currentXML;

	private Transform carouselContent;
	private CoreController coreScript;
	private UIController uiScript;
	private Transform barFill;
	private Text barText;

	/// <summary>
	/// Raised at the start of every DownloadJson and lowered on each of its exit paths; the
	/// populate coroutines poll it until it returns to zero.
	/// </summary>
	private int _pendingDownloads;
	/// <summary>
	/// Reset to false when each download starts and set true only when a download fails but a
	/// cached copy exists, so the last download to finish decides its value.
	/// </summary>
	private bool _local;
	/// <summary>
	/// When false, DownloadAndCache loads nothing and opens the procedure with whatever
	/// currentBundle and currentXML already hold.
	/// </summary>
	public bool ActiveBundleDownload = true;
	/// <summary>
	/// Rebuilt from the "localProcedures" key by each populate coroutine, and extended by
	/// DownloadAndCache when a new bundle is first saved.
	/// </summary>
	public List<procedureQRInfo> localProcedureNames;
	public List<procedureQRInfo> remoteProcedureNames;
	/// <summary>
	/// The remote catalog when online, or a copy of _localProceduresList when offline;
	/// DownloadAndCache and PlaySessionProcedure look procedures up here by assetName.
	/// </summary>
	private List<Procedure> _proceduresList;
	private List<Procedure> _localProceduresList;
	/// <summary>
	/// Deserialized once, in StartSession, and never reloaded afterwards, so later sessions.json
	/// downloads do not change it.
	/// </summary>
	private List<Session> _sessionsList; 


	/// <summary>
	/// A value of -1 means no training session is running; PlayNextProcedureInSessionList requires
	/// all three session fields to be set.
	/// </summary>
	private int _curProcIndex = -1;
	private string _curSessionId = string.Empty;
	private int _curSessionIndex = -1;

	private void Start() {

		localProcedureNames = new List<procedureQRInfo>();
		remoteProcedureNames = new List<procedureQRInfo>();

		// The config file is optional; only its first line is used, taken verbatim as serverURL,
		// and any further lines are ignored.
		string configFilePath = Application.persistentDataPath + "/Config/ARConfig.txt";
                if (File.Exists (configFilePath)) {
                        string[] lines = System.IO.File.ReadAllLines (configFilePath);
                        if (lines.Length > 0) {
                                serverURL = lines [0];
                                Debug.Log ("Set Server URL: " + serverURL);
                        }
                }

		coreScript = GetComponent<CoreController> ();
		uiScript = GetComponent<UIController> ();
		// The children BarFill, BarText and Viewport/Content must exist under these objects, or
		// Find returns null and the later progress and carousel code throws.
		barFill = downloadProgress.transform.Find("BarFill");
		barText = downloadProgress.transform.Find ("BarText").GetComponent<Text> ();
		carouselContent = carousel.transform.Find ("Viewport/Content");

		// All panels start hidden; DownloadJson and the populate coroutines show them as work
		// proceeds.
		downloadProgress.SetActive(false);
		loadingJSON.SetActive(false);
		noInternetPopup.SetActive(false);
		carousel.SetActive(false);
		noInternetButton.SetActive(false);

		Initialize();
	}

	public void Reset() {
		downloadProgress.SetActive(false);
		loadingJSON.SetActive(false);
		// Training mode first tries to start the next procedure, in which case the carousel stays
		// hidden. It expects StartSession to have run, because it indexes _sessionsList with
		// _curSessionIndex. Example: a session with three ids at index 1 plays index 2 and
		// returns; at index 2 no next procedure exists, 2 equals 3-1, so the audit session stops
		// and the carousel shows.
		if (coreScript.LoginInfo.SessionType == SessionTypes.Training) {
			if (PlayNextProcedureInSessionList ())
				return;
			else if (_curProcIndex == _sessionsList [_curSessionIndex].ProcedureIds.Count - 1)
				AuditController.Instance().StopSession();  //end of session list 
		} else
			AuditController.Instance().StopSession();  //not necessarily the end of the session that started the procedure (could be ad hoc procedure)
		// Reached whenever no next session procedure was started, so the user can choose again.
		carousel.SetActive(true);
	}

	public void Reconnect() {
		// Runs the whole Initialize again, so both catalogs are re-downloaded and the carousel is
		// rebuilt.
		noInternetPopup.SetActive(false);
		Initialize();
	}

	/// <summary>
	/// Destroy only takes effect at the end of the frame, so DetachChildren removes the children
	/// from the hierarchy at once; cards added in the same frame are then not mixed with the dying
	/// ones.
	/// </summary>
	private void EmptyTransform(Transform parent) {
		foreach (Transform child in parent) {
			Destroy(child.gameObject);
		}
		parent.DetachChildren();
	}

	private void Initialize() {
		// StartCoroutine runs each DownloadJson up to its first yield, so _pendingDownloads is
		// already raised before the populate coroutine checks it. Starting the populate coroutine
		// first would let it see zero and build the carousel from stale data.
		R3DMsgHandler (DateTime.Now + ": Initialize Procedures.json download");
		StartCoroutine (DownloadJson ("procedures.json", "procedures"));
		if (coreScript.LoginInfo.SessionType == SessionTypes.Training) {
			StartCoroutine (DownloadJson ("sessions.json", "sessions"));
			StartCoroutine (PopulateSessionsCarousel (true));
		} else {
			StartCoroutine (PopulateProceduresCarousel (true));
		}
	}

	private IEnumerator DownloadJson(string fileName, string prefsKey) {
		// Every path out of this coroutine lowers the counter again, so the populate coroutines
		// waiting on it are not blocked for good.
		_pendingDownloads++;
		_local = false;
		R3DMsgHandler (DateTime.Now + ": Downloading " + fileName);
		Debug.Log ("Downloading Json: " + fileName);
		loadingJSON.SetActive (true);
		// The request URL is serverURL followed directly by fileName, for example serverURL +
		// "procedures.json".
		UnityWebRequest www = UnityWebRequest.Get (serverURL + fileName);
		Debug.Log (serverURL + fileName);
		www.certificateHandler = new myCertificateHandler ();
		www.SetRequestHeader ("Authorization", "Basic <BASIC_AUTH_CREDENTIALS>");
		yield return www.SendWebRequest ();

		// The timer adds up frame time while the request is not done and marks the download failed
		// once it passes 8 seconds.
		float timer = 0;
		float timeOut = 8f;//timeout in seconds. Allow enough time for media downloading to complete
		bool failed = false;

		while (!www.isDone) {
			if (timer > timeOut) {
				failed = true;
				break;
			}
			timer += Time.deltaTime;
			yield return null;
		}

		// A timeout and a request error are handled the same way: the cached copy under prefsKey
		// is used if there is one.
		if (failed || www.error != null) {
			Debug.Log ("Error downloading JSON: " + www.error);
			
			// With neither a download nor a cache, the popup is shown and the coroutine ends with
			// _local still false; the populate coroutine still runs once the counter drops.
			if (!PreviewLabs.PlayerPrefs.HasKey (prefsKey)) {
				Debug.Log ("No internet and no cache!");
				noInternetPopup.SetActive (true);
				_pendingDownloads--;
				yield break;
			}
			// Makes the populate coroutines show the cached local list instead of parsing the
			// remote catalog.
			_local = true;
			noInternetButton.SetActive (true);
			_pendingDownloads--;
		} else {
			noInternetButton.SetActive (false);
			Debug.Log ("JSON Download");
			R3DMsgHandler (DateTime.Now + ": Downloading procedures.json complete");
			Debug.Log (www.downloadHandler.text);
			// A successful response replaces the cached copy, and Flush writes it out so it is
			// still there after a restart.
			PreviewLabs.PlayerPrefs.SetString (prefsKey, www.downloadHandler.text);
			PreviewLabs.PlayerPrefs.Flush ();
			_pendingDownloads--;
		}
	}


	/// <summary>
	/// Public entry point for showing only the procedures whose serial matches a scanned value;
	/// wait makes it hold until the pending JSON downloads finish.
	/// </summary>
	public void PopulateBySerial (bool wait,string serial){
		StartCoroutine (PopulateProceduresCarouselBySerial(wait,serial));
	}
	/// <summary>
	/// Follows the same flow as PopulateProceduresCarousel, but adds a card only for procedures
	/// whose serial equals qRserialNumber exactly.
	/// </summary>
	public IEnumerator PopulateProceduresCarouselBySerial(bool waitDownload, string qRserialNumber) {
		R3DMsgHandler (DateTime.Now + ": Populating Carousel");
		if (waitDownload) {
			// Polls every 0.1 seconds instead of every frame while the JSON downloads are running.
			while (_pendingDownloads > 0) {
				yield return new WaitForSeconds (0.1f);
			}
		}

		Debug.Log ("load by serial");
		EmptyTransform (carouselContent);

		// The local list is rebuilt from the "localProcedures" JSON that DownloadAndCache writes,
		// which has the shape {"procedures":[...]}.
		if (_localProceduresList != null)
			_localProceduresList.Clear ();
		else
			_localProceduresList = new List<Procedure> ();
		localProcedureNames.Clear ();

		if (PreviewLabs.PlayerPrefs.HasKey ("localProcedures")) {
			SimpleJSON.JSONNode local_procedures = SimpleJSON.JSON.Parse (PreviewLabs.PlayerPrefs.GetString ("localProcedures"));
			for (int i = 0; i < local_procedures ["procedures"].Count; i++) {

				string title = local_procedures ["procedures"] [i] ["name"];
				string assetName = local_procedures ["procedures"] [i] ["assetName"];
				// The version is read as an int and stored back as its integer text, so the later
				// int.Parse on it always succeeds.
				int assetVersion = local_procedures ["procedures"] [i] ["version"].AsInt;
				string targetPlatform = local_procedures ["procedures"] [i] ["targetPlatform"];
				string thumbName = local_procedures ["procedures"] [i] ["thumb"];
				string serial = local_procedures ["procedures"] [i] ["serial"];
				Procedure curProc = new Procedure ();
				curProc.name = title;
				curProc.assetName = assetName;
				curProc.version = assetVersion.ToString ();
				curProc.thumb = thumbName;
				curProc.targetPlatform = targetPlatform;
				curProc.serial = serial;
				// Convert.ToBoolean accepts only "true" or "false" in any case and treats a null
				// string as false; any other text throws FormatException and ends the coroutine.
				curProc.telraVelEnabled = Convert.ToBoolean ((string)local_procedures ["procedures"] [i] ["telraVelEnabled"]);

				_localProceduresList.Add (curProc);

				procedureQRInfo qrInfo = new procedureQRInfo (curProc.serial, curProc.version, curProc.assetName);
				Debug.Log ("new procedure:"+qrInfo.procedureSerial);
				localProcedureNames.Add (qrInfo);
				Debug.Log (localProcedureNames.Count);
			}
		}

		if (_proceduresList != null)
			_proceduresList.Clear ();
		else
			_proceduresList = new List<Procedure> ();
		// Online, the remote list is parsed from the freshly cached "procedures" key, and
		// remoteProcedureNames is rebuilt to match it.
		if (_local == false) {
			_proceduresList.Clear ();
			remoteProcedureNames.Clear ();
			//ONLINE: DOWNLOADED
			SimpleJSON.JSONNode procedures = SimpleJSON.JSON.Parse (PreviewLabs.PlayerPrefs.GetString ("procedures"));
			for (int i = 0; i < procedures ["procedures"].Count; i++) {

				string title = procedures ["procedures"] [i] ["name"];
				string assetName = procedures ["procedures"] [i] ["assetName"];
				int assetVersion = procedures ["procedures"] [i] ["version"].AsInt;
				string thumbName = procedures ["procedures"] [i] ["thumb"];
				string targetPlatform = procedures ["procedures"] [i] ["targetPlatform"];
				string telraVelEnabled = procedures ["procedures"] [i] ["telraVelEnabled"];
				string serial = procedures ["procedures"] [i] ["serial"];
				Procedure remoteProc = new Procedure ();
				remoteProc.name = title;
				remoteProc.assetName = assetName;
				remoteProc.version = assetVersion.ToString ();
				remoteProc.thumb = thumbName;
				remoteProc.targetPlatform = targetPlatform;
				remoteProc.telraVelEnabled = Convert.ToBoolean (telraVelEnabled);
				remoteProc.serial = serial;

				_proceduresList.Add (remoteProc);

				remoteProcedureNames.Add (new procedureQRInfo(remoteProc.serial,remoteProc.version,remoteProc.assetName));
			}


		} else {
			//OFFLINE: CACHED
			_proceduresList = new List<Procedure> (_localProceduresList);
		}
		Debug.Log (Enumerable.Count (_proceduresList));
		foreach (Procedure proc in _proceduresList) {

			string targetPlatform = proc.targetPlatform;
			Debug.Log (proc.name+":"+targetPlatform);
			// Keeps only procedures whose platform is empty or exactly "Android"; a null value is
			// not equal to string.Empty, so it is skipped as well.
			if (string.Empty != targetPlatform && "Android" != targetPlatform) {
				continue;
			}
			// For logins that need TelraVel support, procedures without that flag are left out.
			if (coreScript.LoginInfo.IsTelravelSupport && !proc.telraVelEnabled) {
				continue;
			}
			Debug.Log (proc.serial);
			Debug.Log (qRserialNumber);
			// Uses ordinal string comparison, so serials differing only in case do not match.
			if (proc.serial != qRserialNumber) {
				Debug.Log ("no match");
				continue;
			}

			GameObject instance = Instantiate(CachedResources.Load<GameObject>("UI Elements/Single_Display"));
			Transform instanceTransf = instance.transform;
			instanceTransf.SetParent(carouselContent, false);

			string title = proc.name;
			string assetName = proc.assetName;
			int assetVersion = int.Parse(proc.version);
			string thumbName = proc.thumb;
			string thumbUrl = serverURL + thumbName;
			string serial = proc.serial;
			Texture2D thumb = new Texture2D(4, 4);

			// Thumbnails are cached at MediaCache/Procedures/<procedure name>/<thumb>. The file is
			// only read or written when both the folder and the file resolve inside that root.
			// Example: a name of "../x" resolves outside the root, so cacheable is false and the
			// thumbnail is downloaded each time.
			string localFolder = Application.persistentDataPath + "/MediaCache/Procedures/";
			string localName = localFolder + proc.name+"/" + thumbName;
			bool cacheable = IsInsideFolder (localFolder, localFolder + proc.name) && IsInsideFolder (localFolder, localName);
			if (cacheable && File.Exists (localName)) {
				Debug.Log ("AssetBundle Thumb Server URL: " + localName);
				// LoadImageIntoTexture resizes the 4x4 placeholder texture to the image's own
				// size.
				WWW wwwCache = new WWW ("file://" + localName);
				yield return wwwCache;
				wwwCache.LoadImageIntoTexture (thumb);
				Debug.Log ("Thumb loaded from Cache");
			} else {
				UnityWebRequest www = UnityWebRequestTexture.GetTexture (thumbUrl);
				www.certificateHandler = new myCertificateHandler ();
				www.SetRequestHeader ("Authorization", "Basic <BASIC_AUTH_CREDENTIALS>");
				yield return www.SendWebRequest ();

				thumb = DownloadHandlerTexture.GetContent(www);

				if (cacheable) {
					string localPath = localFolder + proc.name;
					//Check if directory doesn't exist 
					if (!Directory.Exists (localPath)) {
						//Create directory 
						Directory.CreateDirectory (localPath);
					}
					if (!Directory.Exists (localPath)) {
						Debug.Log ("Folder creation failed (" + localPath + ")");
						throw (new Exception ("Folder creation failed (" + localPath + ")"));
					}
					// An existing file is never overwritten, so a changed image with the same
					// thumb name on the server is not picked up once it is cached.
					if (!File.Exists (localName)) {
						File.WriteAllBytes (localName, www.downloadHandler.data);
					}
					Debug.Log ("Thumb loaded from server and cached");
				}
			}

			instanceTransf.Find("ThumbContainer/Thumb").GetComponent<Image>().sprite = ConvertTexture(thumb);
			instanceTransf.Find("Title").GetComponent<Text>().text = title;
			// Each card's button is wired to DownloadBundle with this procedure's asset name,
			// version and title.
			AddListener(instanceTransf.GetComponent<Button>(), assetName, assetVersion, title);
		}

		// The loading indicator is hidden and the carousel shown only after every thumbnail has
		// been loaded.
		loadingJSON.SetActive(false);
		carousel.SetActive(true);
		R3DMsgHandler (DateTime.Now + ": Populating Carousel Procedures Complete");
	}



	//create a carousel for the procedures (contents of procedures.json)
	private IEnumerator PopulateProceduresCarousel(bool waitDownload) {
		// Builds one card for every procedure that passes the platform and TelraVel filters, after
		// the pending JSON downloads finish.
		R3DMsgHandler (DateTime.Now + ": Populating Carousel");
		if (waitDownload) {
			while (_pendingDownloads > 0) {
				yield return new WaitForSeconds (0.1f);
			}
		}

		// Old cards are cleared before the lists are rebuilt, so running this again does not
		// duplicate entries.
		EmptyTransform (carouselContent);

		if (_localProceduresList != null)
			_localProceduresList.Clear ();
		else
			_localProceduresList = new List<Procedure> ();
		localProcedureNames.Clear ();

		if (PreviewLabs.PlayerPrefs.HasKey ("localProcedures")) {
			SimpleJSON.JSONNode local_procedures = SimpleJSON.JSON.Parse (PreviewLabs.PlayerPrefs.GetString ("localProcedures"));
			for (int i = 0; i < local_procedures ["procedures"].Count; i++) {

				string title = local_procedures ["procedures"] [i] ["name"];
				string assetName = local_procedures ["procedures"] [i] ["assetName"];
				int assetVersion = local_procedures ["procedures"] [i] ["version"].AsInt;
				string targetPlatform = local_procedures ["procedures"] [i] ["targetPlatform"];
				string thumbName = local_procedures ["procedures"] [i] ["thumb"];
				string serial = local_procedures ["procedures"] [i] ["serial"];
				Procedure curProc = new Procedure ();
				curProc.name = title;
				curProc.assetName = assetName;
				curProc.version = assetVersion.ToString ();
				curProc.thumb = thumbName;
				curProc.targetPlatform = targetPlatform;
				curProc.serial = serial;
				curProc.telraVelEnabled = Convert.ToBoolean ((string)local_procedures ["procedures"] [i] ["telraVelEnabled"]);

				_localProceduresList.Add (curProc);

				procedureQRInfo qrInfo = new procedureQRInfo (curProc.serial, curProc.version, curProc.assetName);
				Debug.Log ("new procedure:"+qrInfo.procedureSerial);
				localProcedureNames.Add (qrInfo);
				Debug.Log (localProcedureNames.Count);
			}
		}

		if (_proceduresList != null)
			_proceduresList.Clear ();
		else
			_proceduresList = new List<Procedure> ();
		// Chooses between the remote catalog and the cached local list based on _local, which
		// DownloadJson sets.
		if (_local == false) {
			_proceduresList.Clear ();
			remoteProcedureNames.Clear ();
			//ONLINE: DOWNLOADED
			SimpleJSON.JSONNode procedures = SimpleJSON.JSON.Parse (PreviewLabs.PlayerPrefs.GetString ("procedures"));
			for (int i = 0; i < procedures ["procedures"].Count; i++) {

				string title = procedures ["procedures"] [i] ["name"];
				string assetName = procedures ["procedures"] [i] ["assetName"];
				int assetVersion = procedures ["procedures"] [i] ["version"].AsInt;
				string thumbName = procedures ["procedures"] [i] ["thumb"];
				string targetPlatform = procedures ["procedures"] [i] ["targetPlatform"];
				string telraVelEnabled = procedures ["procedures"] [i] ["telraVelEnabled"];
				string serial = procedures ["procedures"] [i] ["serial"];
				Procedure remoteProc = new Procedure ();
				remoteProc.name = title;
				remoteProc.assetName = assetName;
				remoteProc.version = assetVersion.ToString ();
				remoteProc.thumb = thumbName;
				remoteProc.targetPlatform = targetPlatform;
				remoteProc.telraVelEnabled = Convert.ToBoolean (telraVelEnabled);
				remoteProc.serial = serial;
				
				_proceduresList.Add (remoteProc);

				remoteProcedureNames.Add (new procedureQRInfo(remoteProc.serial,remoteProc.version,remoteProc.assetName));
		}


	} else {
			//OFFLINE: CACHED
			_proceduresList = new List<Procedure> (_localProceduresList);
	}
		Debug.Log (Enumerable.Count (_proceduresList));
		foreach (Procedure proc in _proceduresList) {
			
			string targetPlatform = proc.targetPlatform ;
			Debug.Log (proc.name+":"+targetPlatform);

			// Same platform rule as the serial version: only an empty value or "Android" is kept.
			if (string.Empty != targetPlatform && "Android" != targetPlatform) {
				continue;
			}
			if (coreScript.LoginInfo.IsTelravelSupport && !proc.telraVelEnabled) {
				continue;
			}
			
			GameObject instance = Instantiate(CachedResources.Load<GameObject>("UI Elements/Single_Display"));
			Transform instanceTransf = instance.transform;
			instanceTransf.SetParent(carouselContent, false);

			string title = proc.name;
			string assetName = proc.assetName;
			int assetVersion = int.Parse(proc.version);
			string thumbName = proc.thumb;
			string thumbUrl = serverURL + thumbName;
			string serial = proc.serial;
			// The 4x4 texture remains the thumbnail if loading or decoding below fails.
			Texture2D thumb = new Texture2D(4, 4);

			string localFolder = Application.persistentDataPath + "/MediaCache/Procedures/";
			string localName = localFolder + proc.name+"/" + thumbName;
			bool cacheable = IsInsideFolder (localFolder, localFolder + proc.name) && IsInsideFolder (localFolder, localName);
			if (cacheable && File.Exists (localName)) {
				Debug.Log ("AssetBundle Thumb Server URL: " + localName);
				WWW wwwCache = new WWW ("file://" + localName);
				yield return wwwCache;
				wwwCache.LoadImageIntoTexture (thumb);
				Debug.Log ("Thumb loaded from Cache");
			} else {
				UnityWebRequest www = UnityWebRequestTexture.GetTexture (thumbUrl);
				www.certificateHandler = new myCertificateHandler ();
				www.SetRequestHeader ("Authorization", "Basic <BASIC_AUTH_CREDENTIALS>");
				yield return www.SendWebRequest ();

				Debug.Log (thumbUrl);
				// A decoding failure is only logged; the card then shows the placeholder texture.
				try{
				thumb = DownloadHandlerTexture.GetContent (www);
				}catch{
					Debug.Log ("error");
				}
				// The raw response bytes are written to the cache path, but only if no file exists
				// there yet.
				if (cacheable) {
					string localPath = localFolder + proc.name;
					//Check if directory doesn't exist 
					if (!Directory.Exists (localPath)) {
						//Create directory 
						Directory.CreateDirectory (localPath);
					}
					if (!Directory.Exists (localPath)) {
						Debug.Log ("Folder creation failed (" + localPath + ")");
						throw (new Exception ("Folder creation failed (" + localPath + ")"));
					}
					if (!File.Exists (localName)) {
						File.WriteAllBytes (localName, www.downloadHandler.data);
					}
					Debug.Log ("Thumb loaded from server and cached");
				}
			}

			instanceTransf.Find("ThumbContainer/Thumb").GetComponent<Image>().sprite = ConvertTexture(thumb);
			instanceTransf.Find("Title").GetComponent<Text>().text = title;
			// The closure in AddListener captures this iteration's values, so every card opens its
			// own bundle.
			AddListener(instanceTransf.GetComponent<Button>(), assetName, assetVersion, title);
		}

		loadingJSON.SetActive(false);
		carousel.SetActive(true);
		R3DMsgHandler (DateTime.Now + ": Populating Carousel Procedures Complete");
	}

	//create a carousel for the sessions (contents of sessions.json)
	private IEnumerator PopulateSessionsCarousel(bool waitDownload) {
		
		// Builds one card per session from the cached "sessions" JSON; selecting a card calls
		// StartSession.
		R3DMsgHandler (DateTime.Now + ": Populating Carousel");		
		if (waitDownload) {
			while (_pendingDownloads > 0) {
				yield return new WaitForSeconds (0.1f);
			}
		}

		// With no cached sessions the coroutine ends here, and the carousel and loading indicator
		// are left as they are.
		string sessionsStr = PreviewLabs.PlayerPrefs.GetString ("sessions");
		if (string.IsNullOrEmpty (sessionsStr))
			yield break;

		// The sessions JSON is a top-level array whose elements carry ID, Name and Image, the same
		// data StartSession later deserializes into Session objects.
		SimpleJSON.JSONNode sessions = SimpleJSON.JSON.Parse (PreviewLabs.PlayerPrefs.GetString ("sessions"));
		EmptyTransform (carouselContent);

		for (int i = 0; i < sessions.Count; i++) {
			
			GameObject instance = Instantiate(CachedResources.Load<GameObject>("UI Elements/Single_Display"));
			Transform instanceTransf = instance.transform;
			instanceTransf.SetParent(carouselContent, false);

			//Create the carousel elements
			string sessionId = sessions [i] ["ID"];
			string title = sessions [i] ["Name"];
			string thumbName = sessions [i] ["Image"];
			string thumbUrl = serverURL + thumbName;
			Texture2D thumb = new Texture2D (4, 4);

			// Session thumbnails are cached directly under persistentDataPath by image name, not
			// under MediaCache.
			string localName = Application.persistentDataPath + "/" + thumbName;
			bool cacheable = IsInsideFolder (Application.persistentDataPath + "/", localName);
			if (cacheable && File.Exists (localName)) {
				
				WWW wwwCache = new WWW ("file://" + localName);
				yield return wwwCache;
				wwwCache.LoadImageIntoTexture (thumb);
				Debug.Log ("Thumb loaded from Cache");
			} else {
				
				WWW wwwThumb = new WWW (thumbUrl);
				yield return wwwThumb;
			
				// Downloaded bytes are decoded into the placeholder texture and then written to
				// the cache path unchanged.
				wwwThumb.LoadImageIntoTexture (thumb);
				if (cacheable) {
					if (!File.Exists (localName)) {
						File.WriteAllBytes (localName, wwwThumb.bytes);
					}
					Debug.Log ("Thumb loaded from server and cached");
				}
			}

			instanceTransf.Find("ThumbContainer/Thumb").GetComponent<Image>().sprite = ConvertTexture(thumb);
			instanceTransf.Find("Title").GetComponent<Text>().text = title;
			// Each card starts its session by ID when clicked.
			AddListener(instanceTransf.GetComponent<Button>(), sessionId);
		}

		// The local list is rebuilt so that PlaySessionProcedure and DownloadAndCache can look up
		// cached bundles and versions; _proceduresList is not built here but in StartSession.
		if (_localProceduresList != null)
			_localProceduresList.Clear ();
		else
			_localProceduresList = new List<Procedure> ();
		localProcedureNames.Clear ();

		if (PreviewLabs.PlayerPrefs.HasKey ("localProcedures")) {
			SimpleJSON.JSONNode local_procedures = SimpleJSON.JSON.Parse (PreviewLabs.PlayerPrefs.GetString ("localProcedures"));
			for (int i = 0; i < local_procedures ["procedures"].Count; i++) {

				string title = local_procedures ["procedures"] [i] ["name"];
				string assetName = local_procedures ["procedures"] [i] ["assetName"];
				int assetVersion = local_procedures ["procedures"] [i] ["version"].AsInt;
				string targetPlatform = local_procedures ["procedures"] [i] ["targetPlatform"];
				string thumbName = local_procedures ["procedures"] [i] ["thumb"];
				string serial = local_procedures ["procedures"] [i] ["serial"];
				Procedure curProc = new Procedure ();
				curProc.name = title;
				curProc.assetName = assetName;
				curProc.version = assetVersion.ToString ();
				curProc.thumb = thumbName;
				curProc.targetPlatform = targetPlatform;
				curProc.serial = serial;
				curProc.telraVelEnabled = Convert.ToBoolean ((string)local_procedures ["procedures"] [i] ["telraVelEnabled"]);

				_localProceduresList.Add (curProc);

				procedureQRInfo qrInfo = new procedureQRInfo (curProc.serial, curProc.version, curProc.assetName);
				Debug.Log ("new procedure"+qrInfo.procedureSerial);
				localProcedureNames.Add (qrInfo);
				Debug.Log ("local:"+curProc.name);
			}
		}

		loadingJSON.SetActive(false);
		carousel.SetActive(true);
	}

	private void AddListener(Button button, string assetName, int assetVersion, string title) {
		// A delegate is added on every call, so a button wired twice triggers its download twice.
		button.onClick.AddListener (delegate {
			DownloadBundle (assetName, assetVersion, title);
		});
	}

	private void AddListener(Button button, string sessionId) {
		button.onClick.AddListener (delegate {
			StartSession (sessionId);
		});
	}

	Sprite ConvertTexture(Texture2D texture) {
		// The sprite covers the whole texture and has a centred pivot.
		return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
	}

	/// <summary>
	/// Normalizes baseFolder to its full path with exactly one trailing separator and checks that
	/// path resolves under it, using a case-sensitive ordinal comparison. Example: base
	/// "/d/MediaCache/" and path "/d/MediaCache/../x" resolve to "/d/x", so the result is false.
	/// The base itself also counts as inside, and paths that GetFullPath rejects return false.
	/// </summary>
	private static bool IsInsideFolder(string baseFolder, string path) {
		try {
			string root = Path.GetFullPath (baseFolder).TrimEnd (Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string full = Path.GetFullPath (path);
			return full.StartsWith (root, StringComparison.Ordinal) || full + Path.DirectorySeparatorChar == root;
		} catch (Exception) {
			return false;
		}
	}

	/// <summary>
	/// Unloads the previous bundle while keeping its instantiated objects. Outside training, it
	/// opens an audit session named after the bundle; in training, StartSession has already opened
	/// one.
	/// </summary>
	public void DownloadBundle(string bundleName, int version, string title) {

		R3DMsgHandler (DateTime.Now + ": Downloading Asset Bundle");
		if (currentBundle != null) {
			currentBundle.Unload (false);
		}
		if (coreScript.LoginInfo.SessionType != SessionTypes.Training)
			AuditController.Instance ().StartSession (coreScript.LoginInfo, bundleName);
		StartCoroutine (DownloadAndCache (bundleName, version, title));
	}

	/// <summary>
	/// Loads the bundle from MediaCache when a local record with an equal or newer version exists,
	/// and otherwise downloads it, saves it, records it in "localProcedures" and loads it from
	/// disk. Each branch finally calls OpenProcedure, InstantiateProcedure and SetDefaultMode in
	/// that order.
	/// </summary>
	private IEnumerator DownloadAndCache(string bundleName, int version, string title) {
		Debug.Log ("DownloadAndCache:" + bundleName);

		if (ActiveBundleDownload) {
			carousel.SetActive (false);
			loadingJSON.SetActive (true);
			Debug.Log ("Downloading Asset");
			// Waits for Unity's cache system to be ready before any bundle work starts.
			while (!Caching.ready)
				yield return null;

			Debug.Log ("AssetBundle Server URL: " + serverURL);
			Debug.Log ("AssetBundle: " + bundleName);

			string localName = Application.persistentDataPath + "/MediaCache/" + bundleName;
			Debug.Log ("Local Bundle: " + localName);
			// A bundle name that resolves outside MediaCache throws here, ending the coroutine
			// with the carousel hidden and the loading indicator showing.
			if (!IsInsideFolder (Application.persistentDataPath + "/MediaCache/", localName)) {
				throw (new Exception ("Invalid asset bundle name: " + bundleName));
			}


			//get remote procedure 
			Procedure proc = _proceduresList.Find (e => e.assetName == bundleName);
			Procedure localProc = null;
			if (_localProceduresList != null)
				localProc = _localProceduresList.Find (e => e.assetName == bundleName);

			if(localProc == null){
				Debug.Log ("local is null");
			}

			if(proc == null){
				Debug.Log ("remote is null");
			}

			// A bundle found in neither list causes no load, and the coroutine ends with the
			// loading indicator still visible.
			if (proc != null || localProc != null) {
				// Uses the local file only when it exists, has a record, and the requested version
				// is not newer. Example: a local version of 3 with version 3 requested loads from
				// disk; with 4 requested, it downloads.
				if (File.Exists (localName) && localProc != null && version <= int.Parse (localProc.version)) {
					#region Asset Local Load

					WWW wwwCache = new WWW ("file://" + localName);
					Debug.Log ("Loading Asset from local");
					Debug.Log ("AssetBundle local Path: " + localName);
					downloadProgress.SetActive (true);
					while (!wwwCache.isDone) {
						// Progress runs from 0 to 1 and scales the bar on X; the label is the
						// floored percentage, so 0.456 shows "45%".
						barFill.localScale = new Vector3 (wwwCache.progress, 1f, 1f);
						barText.text = Mathf.FloorToInt (wwwCache.progress * 100f).ToString () + "%";
						yield return null;
					}

					yield return wwwCache;
					if (wwwCache.error != null) {
						throw (new Exception ("Local cache load had an error:" + wwwCache.error));
					}
					byte[] localXMLBytes = wwwCache.bytes;
					downloadProgress.SetActive (false);
					Debug.Log ("Loaded Asset: " + wwwCache.assetBundle.name);

					currentBundle = wwwCache.assetBundle;
					// Only the last TextAsset's text survives in currentXML.
					foreach (TextAsset ta in currentBundle.LoadAllAssets<TextAsset>()) {
						currentXML = ta.text;
					}

					uiScript.OpenProcedure ();
					coreScript.InstantiateProcedure ();
					uiScript.SetDefaultMode ();
                    #endregion
                }
                else
                {
					Debug.Log("Downloading Asset");
					Debug.Log("AssetBundle Server URL: " + serverURL);
					Debug.Log(serverURL + bundleName);
					Debug.Log(serverURL + "bundles/" + title + "/" + bundleName);
                    // The bundle URL is serverURL + "bundles/" + title + "/" + bundleName, with
                    // the procedure's display name used as a folder.
                    using (UnityWebRequest www = UnityWebRequestAssetBundle.GetAssetBundle(serverURL + "bundles/" + title + "/" + bundleName)) 
                    {						
						www.certificateHandler = new myCertificateHandler ();
                        www.downloadHandler = new  CustomAssetBundleDownloadHandler (Application.persistentDataPath + "///MediaCache/"+ bundleName);
						www.SetRequestHeader ("Authorization", "Basic <BASIC_AUTH_CREDENTIALS>");
						downloadProgress.SetActive (true);
						yield return www.SendWebRequest ();
                            
                        while (!www.isDone) {
							Debug.Log ("bar fill");
							Debug.Log (www.downloadProgress);
							barFill.localScale = new Vector3 (www.downloadProgress, 1f, 1f);
							barText.text = Mathf.FloorToInt (www.downloadProgress * 100f).ToString () + "%";
							yield return null;
						}
						// A failed download throws here, before any record is written, so
						// "localProcedures" still lists only bundles that downloaded successfully.
						if (www.error != null) { 
							throw (new Exception ("WWW download had an error:" + www.error));
						}
						downloadProgress.SetActive (false);

						//save locally
						Debug.Log ("Saving Local Asset: " + localName);
						string localPath = Application.persistentDataPath + "/MediaCache/";
						//Check if directory doesn't exist 
						if (!Directory.Exists (localPath)) {
							//Create directory 
							Directory.CreateDirectory (localPath);
						}
						if (!Directory.Exists (localPath)) {
							Debug.Log ("Folder creation failed (" + localPath + ")");
							throw (new Exception ("Folder creation failed (" + localPath + ")"));
						}
						Debug.Log ("Saved Local Asset: " + localName);


						// If localProc is null here, proc cannot be null because of the check
						// above, so copying its fields cannot dereference null.
						if (localProc == null) {
							Procedure new_procedure = new Procedure ();
							new_procedure.targetPlatform = proc.targetPlatform;
							new_procedure.name = proc.name;
							new_procedure.assetName = proc.assetName;
							new_procedure.thumb = proc.thumb;
							new_procedure.version = proc.version;
							new_procedure.telraVelEnabled = proc.telraVelEnabled;
							new_procedure.targetPlatform = proc.targetPlatform;
							new_procedure.serial = proc.serial;

							if (_localProceduresList == null)
								_localProceduresList = new List<Procedure> ();
							_localProceduresList.Add (new_procedure);

							procedureQRInfo qrInfo = new procedureQRInfo (new_procedure.serial, new_procedure.version, proc.assetName);
							Debug.Log ("new procedure "+qrInfo.procedureSerial);
							Debug.Log (localProcedureNames.Count);
							localProcedureNames.Add (qrInfo);
						} else
							localProc.version = version.ToString ();

						// Wraps the list as {"procedures":[...]} so the populate coroutines can
						// read it back with ["procedures"]; this relies on Procedure's serialized
						// names matching the keys they read.
						string jsonString = JsonConvert.SerializeObject (_localProceduresList);
						Debug.Log (jsonString);
						jsonString = "{" + '"' + "procedures" + '"' + ':' + jsonString + "}";
						Debug.Log (jsonString);
						PreviewLabs.PlayerPrefs.SetString ("localProcedures", jsonString);
						PreviewLabs.PlayerPrefs.Flush ();


						#region Asset Local Load

						// The bundle just saved is loaded back from disk instead of being taken
						// from the web request.
						WWW wwwCache = new WWW ("file://" + localName);
						yield return wwwCache;
						currentBundle = wwwCache.assetBundle;
						foreach (TextAsset ta in currentBundle.LoadAllAssets<TextAsset>()) {
							currentXML = ta.text;
						}

						uiScript.OpenProcedure ();
						coreScript.InstantiateProcedure ();
						uiScript.SetDefaultMode ();

						#endregion
					}              
				}
			}
		} else {
			// With bundle downloads turned off, the procedure opens using whatever bundle and text
			// were loaded before.
			uiScript.OpenProcedure ();
			coreScript.InstantiateProcedure ();
			uiScript.SetDefaultMode ();
		}
	}

	void OnDestroy() {
		// Unload(false) frees the bundle data when this component is destroyed, while leaving
		// objects created from it in place.
		if (currentBundle != null) {
			Debug.Log ("Unloading bundle");
			currentBundle.Unload (false);
		}
	}

	//Enable or disable the exit popup
	public void ExitPopup(bool onoff) {
		exitPopup.SetActive(onoff);
	}

	/* 
	 *  runs a procedure from a given session
	 *  uses _sessionsList where all sessions from the JSON list are saved, where sessionIndex is the session index and procIndex is the given index.
	 *  then start download the procedure asset file using DownloadAndCache 
	 */
	private void PlaySessionProcedure(int sessionIndex, int procIndex) {
		// Session procedure ids get the "A_" prefix to form asset names, for example id "12"
		// becomes "A_12". The remote record is preferred over the local one. _proceduresList must
		// hold entries even when only the local record is used. _curProcIndex changes only when a
		// load is actually started.
		Debug.Log ("PlaySessionProcedure");
		if (_proceduresList != null && _proceduresList.Count > 0) {
			string curAssetName = _sessionsList [sessionIndex].ProcedureIds [procIndex];
			if (!string.IsNullOrEmpty (curAssetName)) {
				string prefix = "A_";

				//get remote procedure 
				Procedure proc = _proceduresList.Find (e => e.assetName == prefix + curAssetName);
				Procedure localProc = null;
				if (_localProceduresList != null)
					localProc =  _localProceduresList.Find (e => e.assetName == prefix + curAssetName);
				if (proc != null) {
					if (procIndex >= 0 && procIndex < _sessionsList [sessionIndex].ProcedureIds.Count) {
						_curProcIndex = procIndex;
						Debug.Log ("remote:" + proc.assetName);
						StartCoroutine (DownloadAndCache (proc.assetName, int.Parse (proc.version), proc.name));
					}
				} else {
					if (localProc != null) {
						if (procIndex >= 0 && procIndex < _sessionsList [sessionIndex].ProcedureIds.Count) {
							Debug.Log ("local:" + localProc.name);
							_curProcIndex = procIndex;
							StartCoroutine (DownloadAndCache (localProc.assetName, int.Parse (localProc.version), localProc.name));
						}
					}
				}
			}
		}
	}

	/*
	 *	called when a session is selected by the user
	 * 
	 */
	private void StartSession(string sessionId) {
		// Sessions come from the cached "sessions" JSON; after the first successful deserialize
		// the list is reused for the rest of the run.
		if (_sessionsList == null)
			_sessionsList = JsonConvert.DeserializeObject<List<Session>> (PreviewLabs.PlayerPrefs.GetString ("sessions"));

		if (_sessionsList != null && _sessionsList.Count > 0) {
			int sessionIndex = -1;
			// IDs are compared exactly; an unknown ID leaves all session state unchanged and does
			// nothing.
			if ((sessionIndex = _sessionsList.FindIndex (e => e.ID == sessionId)) >= 0) {
				//found
				_curSessionId = sessionId;
				_curSessionIndex = sessionIndex;

				// If no carousel has built the procedure list yet, it is read from the cached
				// "procedures" JSON through the Procedures wrapper.
				if (_proceduresList == null) {
					string procedures = PreviewLabs.PlayerPrefs.GetString ("procedures");
					Debug.Log (procedures);
					Procedures proceduresObj = JsonConvert.DeserializeObject<Procedures> (procedures);
					_proceduresList = proceduresObj.procedures;
					Debug.Log (Enumerable.Count (_proceduresList));
				}
			
				// The session name is stored in the login info before the audit session starts,
				// and the same name is passed to AuditController.
				coreScript.LoginInfo.TrainingInfo.TrainingSessionName = _sessionsList [_curSessionIndex].Name;
				AuditController.Instance ().StartSession (coreScript.LoginInfo, _sessionsList [_curSessionIndex].Name);
				// assumes session exists and it has at least one procedure
				PlaySessionProcedure (_curSessionIndex, 0);
			}
		}
	}

	/*
	* plays the next procedure within the session
	* 
	*/
	public bool PlayNextProcedureInSessionList() {
		// True only while a session is running and a later procedure exists. Example: with three
		// ids and _curProcIndex 1, 1 < 2, so index 2 plays; at index 2 the method returns false.
		if(!string.IsNullOrEmpty(_curSessionId) && _curProcIndex >= 0 && _curSessionIndex >= 0 && _curProcIndex < _sessionsList[_curSessionIndex].ProcedureIds.Count-1) {
			PlaySessionProcedure(_curSessionIndex, _curProcIndex + 1);
			return true;
		}
		return false;
	}

	/*
	* write to the log file
	* 
	*/
    public static void R3DMsgHandler(string Msg)
    {
        // Writes to both the Unity console and VT_Log.txt under persistentDataPath.
        Debug.Log("VT_LOG: " + Msg);
        string logPath = System.IO.Path.Combine(Application.persistentDataPath, "VT_Log.txt");
        // StreamWriter creates the file whether or not append is set; appending keeps earlier
        // entries across calls and runs.
        bool append = System.IO.File.Exists(logPath);
        System.IO.StreamWriter file = new System.IO.StreamWriter(logPath, append);
        // Each entry starts with a blank line and a short-time stamp, in front of the caller's own
        // timestamped message; the file is opened and closed on every call.
        file.WriteLine("\r\nVT_LOG " + string.Format("{0}: {1}", DateTime.Now.ToShortTimeString(), Msg));
        file.Close();
    }
}
