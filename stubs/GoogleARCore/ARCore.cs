// Stand-in for the AR phone (GoogleARCore, .CrossPlatform, .Examples.Common): a session that tracks,
// one floor plane reported once detection asks for new planes, a raycast from a screen point through a
// pinhole camera onto that floor, anchors as objects, and cloud anchors hosted and resolved through a
// file under Application.persistentDataPath, so a second run can resolve an id. The setting
// AR_SESSION_STATUS (or Session.simulatedStatus) makes the session report an error instead.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace GoogleARCore
{
    public enum SessionStatus
    {
        None = 0, Initializing = 1, Tracking = 100, LostTracking = 101, NotTracking = 102,
        FatalError = 200, ErrorApkNotAvailable = 201, ErrorPermissionNotGranted = 202
    }

    public static class SessionStatusExtensions
    {
        public static bool IsError(this SessionStatus status) => (int)status >= 200;
    }

    public enum TrackingState { Tracking, Paused, Stopped }

    [Flags]
    public enum TrackableHitFlags { None = 0, PlaneWithinPolygon = 2 }

    public enum TrackableQueryFilter { All, New, Updated }

    public abstract class Trackable
    {
        public virtual TrackingState TrackingState => TrackingState.Tracking;
    }

    public class DetectedPlane : Trackable
    {
        /// <summary>The floor lies this far below where the phone started, with no edge.</summary>
        public const float FloorY = -1.4f;
    }

    public struct TrackableHit
    {
        public Pose Pose { get; internal set; }
    }

    public class ARCoreSessionConfig : UnityEngine.Object { }

    public class ARCoreSession : MonoBehaviour
    {
        public ARCoreSessionConfig SessionConfig;

        void OnEnable() => Session.planeReported = false;
    }

    public class Anchor : MonoBehaviour { }

    public static class Session
    {
        internal static bool planeReported;
        static readonly DetectedPlane floor = new DetectedPlane();

        /// <summary>An error the phone reports instead of tracking; read from AR_SESSION_STATUS at first use.</summary>
        public static SessionStatus? simulatedStatus =
            Enum.TryParse(Environment.GetEnvironmentVariable("AR_SESSION_STATUS"), out SessionStatus s) ? s : (SessionStatus?)null;

        public static SessionStatus Status
        {
            get
            {
                if (simulatedStatus.HasValue) return simulatedStatus.Value;
                bool running = UnityEngine.Engine.Walk().Any(g => g.activeInHierarchy && g.GetComponent<ARCoreSession>() is ARCoreSession c && c.enabled);
                return running ? SessionStatus.Tracking : SessionStatus.None;
            }
        }

        public static void GetTrackables<T>(List<T> trackables, TrackableQueryFilter filter = TrackableQueryFilter.All) where T : Trackable
        {
            trackables.Clear();
            if (Status != SessionStatus.Tracking || (filter == TrackableQueryFilter.New && planeReported)) return;
            planeReported = true;
            if (floor is T plane) trackables.Add(plane);
        }

        public static Anchor CreateAnchor(Pose pose, Trackable trackable = null)
        {
            var go = new GameObject("Anchor");
            go.transform.position = pose.position;
            go.transform.rotation = pose.rotation;
            return go.AddComponent<Anchor>();
        }
    }

    public static class Frame
    {
        const float VerticalFieldOfView = 60f;

        /// <summary>Casts the screen point from the main camera onto the floor plane.</summary>
        public static bool Raycast(float x, float y, TrackableHitFlags filter, out TrackableHit hitResult)
        {
            hitResult = default;
            Camera cam = Camera.main;
            if (cam == null || !Session.planeReported) return false;
            float f = Screen.height / 2f / (float)Math.Tan(VerticalFieldOfView * Math.PI / 360);
            Vector3 dir = cam.transform.rotation * new Vector3((x - Screen.width / 2f) / f, (y - Screen.height / 2f) / f, 1).normalized;
            Vector3 origin = cam.transform.position;
            if (dir.y > -1e-4f) return false;
            float distance = (DetectedPlane.FloorY - origin.y) / dir.y;
            Vector3 point = origin + dir * distance;
            hitResult = new TrackableHit { Pose = new Pose(point, Quaternion.identity) };
            return true;
        }
    }

    /// <summary>Completes after a delay of simulated time, then runs the actions handed to ThenAction.</summary>
    public class AsyncTask<T>
    {
        readonly List<Action<T>> actions = new List<Action<T>>();
        T result;

        public bool IsComplete { get; private set; }

        internal AsyncTask(float seconds, Func<T> produce) => UnityEngine.Engine.After(seconds, () =>
        {
            result = produce();
            IsComplete = true;
            foreach (var a in actions.ToList()) a(result);
        });

        public AsyncTask<T> ThenAction(Action<T> doAfterTaskComplete)
        {
            if (IsComplete) doAfterTaskComplete(result);
            else actions.Add(doAfterTaskComplete);
            return this;
        }
    }
}

namespace GoogleARCore.CrossPlatform
{
    public enum CloudServiceResponse { Success, ErrorInternal, ErrorCloudIdNotFound }

    public struct CloudAnchorResult
    {
        public CloudServiceResponse Response;
        public XPAnchor Anchor;
    }

    public class XPAnchor : MonoBehaviour
    {
        public string CloudId { get; internal set; }
    }

    /// <summary>Cloud anchors: hosting stores the anchor's pose under a new id in a file; resolving reads it back.</summary>
    public static class XPSession
    {
        /// <summary>Seconds of simulated time an upload or a resolve takes.</summary>
        public const float ServiceTime = 6f;

        static string StorePath => Path.Combine(Application.persistentDataPath, "cloud_anchors.txt");

        public static AsyncTask<CloudAnchorResult> CreateCloudAnchor(Anchor anchor)
        {
            Vector3 p = anchor.transform.position;
            Vector3 r = anchor.transform.rotation.eulerAngles;
            return new AsyncTask<CloudAnchorResult>(ServiceTime, () =>
            {
                string id = "ua-" + Guid.NewGuid().ToString("N").Substring(0, 24);
                Directory.CreateDirectory(Application.persistentDataPath);
                File.AppendAllLines(StorePath, new[] { string.Join("\t", new object[] { id, p.x, p.y, p.z, r.x, r.y, r.z }.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture))) });
                return new CloudAnchorResult { Response = CloudServiceResponse.Success, Anchor = MakeAnchor(id, p, Quaternion.Euler(r.x, r.y, r.z)) };
            });
        }

        public static AsyncTask<CloudAnchorResult> ResolveCloudAnchor(string cloudIdentifier) =>
            new AsyncTask<CloudAnchorResult>(ServiceTime, () =>
            {
                string[] line = File.Exists(StorePath)
                    ? File.ReadAllLines(StorePath).Select(l => l.Split('\t')).FirstOrDefault(f => f[0] == cloudIdentifier)
                    : null;
                if (line == null) return new CloudAnchorResult { Response = CloudServiceResponse.ErrorCloudIdNotFound };
                float[] v = line.Skip(1).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return new CloudAnchorResult
                {
                    Response = CloudServiceResponse.Success,
                    Anchor = MakeAnchor(cloudIdentifier, new Vector3(v[0], v[1], v[2]), Quaternion.Euler(v[3], v[4], v[5]))
                };
            });

        static XPAnchor MakeAnchor(string id, Vector3 position, Quaternion rotation)
        {
            var go = new GameObject("CloudAnchor " + id);
            go.transform.position = position;
            go.transform.rotation = rotation;
            var anchor = go.AddComponent<XPAnchor>();
            anchor.CloudId = id;
            return anchor;
        }
    }
}

namespace GoogleARCore.Examples.Common
{
    /// <summary>Shows and hides the plane's mesh (the MeshRenderer on its object).</summary>
    public class DetectedPlaneVisualizer : MonoBehaviour
    {
        DetectedPlane plane;

        public void Initialize(DetectedPlane plane)
        {
            this.plane = plane;
            EnablePlaneMesh();
        }

        public void EnablePlaneMesh() => SetMesh(true);

        public void DisablePlaneMesh() => SetMesh(false);

        void SetMesh(bool shown)
        {
            var mesh = GetComponent<MeshRenderer>();
            if (mesh != null) mesh.enabled = shown;
        }
    }
}
