/*
 * Runs the AR setup. While the ARCore session is tracking, each frame collects newly reported
 * planes when planeDetected is false and gives each a visualizer child. While the game manager
 * still has no horizontal anchor and allows detection, it raycasts from the screen centre to place
 * the arena blueprint. CreateAnchor turns the stored pose into a local anchor for single player or
 * host, or uses the resolved cloud anchor for a joiner. A host uploads its anchor through
 * HostCloudAnchor and starts networking; a joiner resolves cloudAnchorId and spawns the two-player
 * arena there, and ResetSession tears everything down and rebuilds the session.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GoogleARCore;
using GoogleARCore.Examples.Common;
using DG.Tweening;
using GoogleARCore.CrossPlatform;

public class GameArenaDetector : MonoBehaviour
{
    public Camera FirstPersonCamera;

    public GameObject DetectedPlanePrefab;

    /// <summary>
    /// Reused buffer: filled by the New-filter query in Update and read by DetectPlaneHit, which
    /// therefore only checks planes from the most recent query.
    /// </summary>
    private List<DetectedPlane> m_NewPlanes = new List<DetectedPlane>();

    public static GameArenaDetector instance;

    public Anchor anchor;

    public GameObject AnchorReference;

    /// <summary>
    /// Latest hit pose with its rotation reduced to the camera's yaw; CreateAnchor anchors the
    /// arena at it.
    /// </summary>
    public Pose pose;

    public ARCoreSessionConfig sessionConfig;

    public GameObject ARDevice;

    public ARCoreSession session;

    public GameObject anchorReferencePrefab;

    public XPAnchor ResolvedAnchor;

    /// <summary>
    /// Set on the first reported ARCore error, so the toast and alert coroutine start only once.
    /// </summary>
    private bool IsQuitting;

    /// <summary>
    /// Written when HostCloudAnchor succeeds and read by ResolveAnchor.
    /// </summary>
    internal string cloudAnchorId;

    public Text debugText;

    TrackableHit hit;

    /// <summary>
    /// New-plane collection in Update runs only while this is false, and any new plane sets it back
    /// to true.
    /// </summary>
    public bool planeDetected = true;

    public Color planeColor;

    public GameObject cameraAlert;

    /// <summary>
    /// Pending hosting task; ShowLoadingText checks IsComplete on it to decide whether to keep
    /// cycling texts.
    /// </summary>
    AsyncTask<CloudAnchorResult> task;

    /// <summary>
    /// Current loading-text timer; it is killed as soon as hosting finishes.
    /// </summary>
    Sequence sequence;

    public string[] randomLoadTexts;


    /// <summary>
    /// Grows by one per text interval and is wrapped with modulo when picking from randomLoadTexts.
    /// </summary>
    int loadTextindex;

    float mappingStartTime, loadTextStartTime;
    /// <summary>
    /// Sum of the finished text intervals in seconds; it is only logged.
    /// </summary>
    float prevTime;

    /// <summary>
    /// Set once DetectPlaneHit sees a tracking plane; ResetSession does nothing until then.
    /// </summary>
    bool detectedPlane;

    /// <summary>
    /// Last value applied by ShowCameraAlert, so a repeated call with the same value starts no
    /// second fade.
    /// </summary>
    bool settingCamera;

    public bool SplashScreenOver;

    // Start is called before the first frame update
    void Start()
    {
        if (instance == null)
            instance = this;
    }

    // Update is called once per frame
    void Update()
    {
        // Runs before the tracking check so that session errors are still reported while not
        // tracking.
        UpdateApplicationLifecycle();

        if (Session.Status != SessionStatus.Tracking)
        {
            return;
        }

        if (!planeDetected)
        {
            Session.GetTrackables<DetectedPlane>(m_NewPlanes, TrackableQueryFilter.New);

            if (m_NewPlanes.Count > 0)
            {
                planeDetected = true;
                for (int i = 0; i < m_NewPlanes.Count; i++)
                {
                    GameObject planeObject = Instantiate(DetectedPlanePrefab, Vector3.zero, Quaternion.identity,
                    transform);

                    planeObject.GetComponent<DetectedPlaneVisualizer>().Initialize(m_NewPlanes[i]);
                }
            }
        }
        // Stops trying to place the blueprint once an anchor exists or placement is turned off.
        if (!ARGameManager.instance.horizontalAnchorFound && ARGameManager.instance.canDetectPlane)
            DetectPlaneHit();


    }

    internal void ResetSession()
    {
        if (detectedPlane)
            StartCoroutine(Resetter());
    }

    IEnumerator Resetter()
    {
        // The old session is disabled and destroyed immediately so that a fresh component can be
        // added in its place.
        ARCoreSession currentSession = ARDevice.GetComponent<ARCoreSession>();
        currentSession.enabled = false;
        DestroyImmediate(currentSession);

        if (AnchorReference != null)
        {
            if (anchor != null)
                DestroyImmediate(anchor);

            if (ResolvedAnchor != null)
                DestroyImmediate(ResolvedAnchor);

            // AnchorReference was instantiated under the anchor's transform, so destroying its
            // parent removes the anchor object itself.
            DestroyImmediate(AnchorReference.transform.parent.gameObject);

            DestroyImmediate(AnchorReference);
        }

        foreach (Transform child in transform)
        {
            // Removes the plane visualizers spawned in Update.
            Destroy(child.gameObject);
        }

        // The new session is added only after this frame's teardown, then given the stored config
        // and enabled.
        yield return new WaitForEndOfFrame();

        session = ARDevice.AddComponent<ARCoreSession>();
        session.SessionConfig = sessionConfig;
        session.enabled = true;

        detectedPlane = false;
        // Clearing this lets Update call DetectPlaneHit again.
        ARGameManager.instance.horizontalAnchorFound = false;

    }

    /// <summary>
    /// Raycasts the given screen point against plane polygons and moves the blueprint there with
    /// the camera's yaw, copying that rotation into pose so a later anchor matches; with no hit
    /// nothing changes.
    /// </summary>
    public void SetObjectPosition(Vector3 inputPosition)
    {
        if (Frame.Raycast(inputPosition.x,
                inputPosition.y, TrackableHitFlags.PlaneWithinPolygon, out hit))
        {
            Transform bluePrintTransform = ARGameManager.instance.bluePrint.transform;
            bluePrintTransform.position = hit.Pose.position;
            bluePrintTransform.rotation = Quaternion.Euler(0f, Camera.main.transform.rotation.eulerAngles.y, 0f);

            pose = hit.Pose;
            pose.rotation = bluePrintTransform.rotation;
        }

    }


    /// <summary>
    /// Uses the first tracking plane in the list only as a gate; the actual raycast is made from
    /// the screen centre and may hit any plane.
    /// </summary>
    void DetectPlaneHit()
    {
        bool planeDetected = false;

        int planeIndex = 0;

        for (int i = 0; i < m_NewPlanes.Count; i++)
        {
            if (m_NewPlanes[i].TrackingState == TrackingState.Tracking)
            {
                planeDetected = true;
                planeIndex = i;
                break;
            }
        }

        if (planeDetected)
        {
            if (!this.detectedPlane)
            {
                this.detectedPlane = true;
            }

            // Integer division, so a 1080x1920 screen gives (540, 960).
            Vector2 InputPosition = new Vector2(Screen.width / 2, Screen.height / 2);
            if (Frame.Raycast(InputPosition.x,
                  InputPosition.y, TrackableHitFlags.PlaneWithinPolygon, out hit))
            {
                pose = hit.Pose;
                // Keeping only the yaw keeps the arena level while it faces the camera's heading.
                pose.rotation = Quaternion.Euler(0f, Camera.main.transform.rotation.eulerAngles.y, 0f);
                ARGameManager.instance.GenerateBluePrint(pose.position);

                Transform bluePrintTransform = ARGameManager.instance.bluePrint.transform;
                bluePrintTransform.rotation = Quaternion.Euler(0f, Camera.main.transform.rotation.eulerAngles.y, 0f);
                Debug.Log(pose.position);
            }
        }
    }


    public void CreateAnchor()
    {
        // Reduces to "single player or host": both create a local anchor at pose, and
        // AnchorReference becomes its child.
        if (!ARGameManager.instance.isMultiPlayerMode || (ARGameManager.instance.isServer && ARGameManager.instance.isMultiPlayerMode))
        {
            anchor = Session.CreateAnchor(pose);
            AnchorReference = Instantiate(anchorReferencePrefab, anchor.transform);
            ARGameManager.instance.CreateGameArena(anchor.transform);
        }
        else
            ARGameManager.instance.CreateGameArena(ResolvedAnchor.transform);
    }


    /// <summary>
    /// Expects every child to be a visualizer spawned in Update; EnableMesh relies on the same.
    /// </summary>
    public void DisableMesh()
    {
        foreach (Transform child in transform)
        {
            child.GetComponent<DetectedPlaneVisualizer>().DisablePlaneMesh();
        }
    }

    public void EnableMesh()
    {
        foreach (Transform child in transform)
        {
            child.GetComponent<DetectedPlaneVisualizer>().EnablePlaneMesh();
        }
    }

    void UpdateApplicationLifecycle()
    {
        // Only allow the screen to sleep when not tracking.
        if (Session.Status != SessionStatus.Tracking)
        {
            Screen.sleepTimeout = 15;
        }
        else
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        // After an error has been handled, only the sleep timeout is still updated.
        if (IsQuitting)
        {
            return;
        }

        // Show an alert if ARCore was unable to connect.
        if (Session.Status == SessionStatus.ErrorPermissionNotGranted)
        {
            ShowAlertMessage("Camera permission is needed to run this application.");
            IsQuitting = true;
            StartCoroutine(AlertRoutine());

        }
        else if (GoogleARCore.SessionStatusExtensions.IsError(Session.Status))
        {
            ShowAlertMessage("ARCore encountered a problem connecting. Please start the app again.");
            IsQuitting = true;
            StartCoroutine(AlertRoutine());
        }
    }

    IEnumerator AlertRoutine()
    {
        // Holds the alert back until the splash screen has finished.
        yield return new WaitUntil(() => SplashScreenOver);

        ShowCameraAlert(true);
    }

    /// <summary>
    /// Fades in, then in the fade callback shows or hides the alert; on hiding it opens the app's
    /// Android settings page and then fades out. Exceptions are logged so the fade-out still runs.
    /// </summary>
    public void ShowCameraAlert(bool value)
    {
        if (settingCamera != value)
        {
            settingCamera = value;
            TweenCallback tweenCallback = delegate
            {
                cameraAlert.SetActive(value);
                if(value==false)
                {
                    try
                    {
                        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                        {
                            using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                            {
                                string packageName = currentActivity.Call<string>("getPackageName");

                                using (AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri"))                            // Access Android Uri class
                                {
                                    // Builds a "package" URI from the package name, which the
                                    // settings intent uses to target this app.
                                    using (AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null))       // Invoke uriClass.fromParts method
                                    {
                                        using (AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", uriObject))
                                        {
                                            intentObject.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
                                            intentObject.Call<AndroidJavaObject>("setFlags", 0x10000000);

                                            currentActivity.Call("startActivity", intentObject);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
                ARGameManager.instance.AnimateFadeOut();
            };

            ARGameManager.instance.AnimateFadeIn().OnComplete(tweenCallback);
        }
    }

    void DoQuit()
    {
        Application.Quit();
    }

    public void ShowAlertMessage(string message)
    {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        if (unityActivity != null)
        {
            AndroidJavaClass toastClass = new AndroidJavaClass("android.widget.Toast");
            // Android widgets must be created on the UI thread, so the toast is built inside
            // runOnUiThread.
            unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                AndroidJavaObject toastObject = toastClass.CallStatic<AndroidJavaObject>("makeText", unityActivity,
                    message, 0);
                toastObject.Call("show");
            }));
        }
    }

    /// <summary>
    /// Hosts the current anchor to Google's Cloud Anchor service. Upon success
    /// the cloud identifier is stored and the network is initialized as host.
    /// </summary>
    public void HostCloudAnchor()
    {
        Debug.Log("Trying to host anchor");
        // The mapping flag, report, hidden plane meshes and reset text counters are all set before
        // the upload starts.
        ARGameManager.instance.wasMapping = true;
        GACustomEvents.instance.ReportMultiPlayerGameMapping((int)ARGameManager.instance.ARGameMode);
        DisableMesh();
        mappingStartTime = Time.time;
        loadTextindex = 0;
        prevTime = 0;
        ShowLoadingText();
        // The task is assigned after ShowLoadingText starts, and that timer only reads it 2.5
        // seconds later.
        task = XPSession.CreateCloudAnchor(anchor);
        task.ThenAction(result =>
        {
            Debug.Log(Time.time - mappingStartTime);
            if (sequence != null)
                sequence.Kill();
            // On failure, clears the flag, reports it, re-enables the host button, shows the
            // meshes again and stops.
            if (result.Response != CloudServiceResponse.Success)
            {
                Debug.Log(string.Format("Failed to host cloud anchor: {0}", result.Response));
                ARGameManager.instance.wasMapping = false;
                GACustomEvents.instance.ReportMultiPlayerGameMappingDone((int)ARGameManager.instance.ARGameMode, false);
                ARGameManager.instance.EnableHostButton(true, true);
                EnableMesh();
                return;
            }

            GACustomEvents.instance.ReportMultiPlayerGameMappingDone((int)ARGameManager.instance.ARGameMode, true);
            Debug.Log(string.Format("Cloud anchor was created and saved {0}", result.Anchor.CloudId));
            // Stores the cloud id, marks mapping as done and starts the network as host.
            cloudAnchorId = result.Anchor.CloudId;
            CustomNetworkManager.instance.mappingDone = true;
            CustomNetworkManager.instance.InitializeNetwork(true);
        });
    }


    /// <summary>
    /// Shows one text for 2.5 seconds, then calls itself again with the next index while the task
    /// is still pending; with 3 texts the fourth call wraps to index 0.
    /// </summary>
    public void ShowLoadingText()
    {
        sequence = DOTween.Sequence();
        loadTextStartTime = Time.time;
        ARGameManager.instance.SetLoadingText("UPLOADING GAME INFO", randomLoadTexts[loadTextindex % randomLoadTexts.Length],-1);
        sequence.AppendInterval(2.5f);
        sequence.OnComplete(() =>
        {
            sequence = null;
            if (!this.task.IsComplete)
            {
                loadTextindex++;
                prevTime += (Time.time - loadTextStartTime);
                Debug.Log(prevTime+"/"+task.IsComplete);
                ShowLoadingText();
            }
        });
    }

    public void ResolveAnchor()
    {
        Debug.Log(cloudAnchorId);
        // Set while the resolve request is pending and cleared on either outcome.
        ARGameManager.instance.wasSyncing = true;
        XPSession.ResolveCloudAnchor(cloudAnchorId).ThenAction(result =>
        {
            ARGameManager.instance.wasSyncing = false;
            if (result.Response != CloudServiceResponse.Success)
            {
                // A failed resolve is only reported and logged, and the anchor state stays
                // unchanged.
                GACustomEvents.instance.ReportMultiPlayerGameSyncFail((int)ARGameManager.instance.ARGameMode,ARGameManager.instance.isServer);
                Debug.Log(string.Format("Resolving Error: {0}.", result.Response));
            }
            else
            {
                ResolvedAnchor = result.Anchor;
                // Stores the anchor, notifies the pipeline, parents a fresh reference under the
                // resolved anchor and hides a fixed child in the main camera's hierarchy.
                CustomNetworkManager.instance.pipeline.LocationSynced();
                AnchorReference = Instantiate(anchorReferencePrefab, ResolvedAnchor.transform);
                Camera.main.transform.GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(false);
                StartCoroutine(SpawnClock());
            }
        });
    }

    IEnumerator SpawnClock()
    {
        // Waits until the end of the frame before reading the reference's position and rotation
        // for the arena.
        yield return new WaitForEndOfFrame();

        ARGameManager.instance.InitializeTwoPlayerArena(AnchorReference.transform.position, AnchorReference.transform.rotation);
    }

}
