/*
 * Places a single puzzle camera so that it frames the stage, and runs a close-up and a shake
 * effect that are triggered by events. Start reads the map size from the object tagged
 * "PuzzleGame" and derives the stage rectangle, its centre and a size used to push the camera
 * back. After that, Update either rebuilds the framing pose each frame or, once a close-up event
 * arrives, blends toward a point near the event's source. A shake event adds a short wobble on top
 * of whichever pose was set that frame, and the static SetEnable can pause all of Update.
 */
using System;
using Telmeno;
using UnityEngine;


public class PuzzleCamera : MonoBehaviour
{
    /// <summary>
    /// Holds the first instance that ran Awake; any later instance removes itself there.
    /// </summary>
    public static PuzzleCamera s_currCam;

    /// <summary>
    /// Shared by every instance; while it is false, Update does nothing, so the pose, the close-up
    /// blend and any shake all freeze.
    /// </summary>
    public static bool m_sbEnable = true;
    public static void SetEnable(bool enable)
    {
        m_sbEnable = enable;
    }

    public int m_minStageSize = 5;

    public int m_maxStageSize = 10;

    public int m_maxDistOffset = 80;

    public bool m_debugDist = false;

    public float m_fov = 25.0f;

    [Compact]
    public Vector3 m_angle = new Vector3(50, -7, 0);
    
    [Compact]
    public Vector3 m_distance = new Vector3(0, 0, -200);
    
    [Compact]
    public Vector3 m_focusOffset = new Vector3(0, -7.5f, 0);
    
    /// <summary>
    /// Keeps its previous value (zero at first) if the close-up source is not a MonoBehaviour.
    /// </summary>
    private Vector3 m_closeUpFocus;
    public string m_closeUpEvent = "GameShowResult";
    
    [Compact]
    public Vector3 m_closeUpAngle = new Vector3(10, 0, 0);
    
    [Compact]
    public Vector3 m_closeUpDistance = new Vector3(0, 0, -20);
    
    [Compact]
    public Vector3 m_closeUpFocusOffset = new Vector3(0, 7, 0);

    public float m_closeUpTime = 1.0f;

    private bool m_closeUp = false;
    private float m_closeUpTimer = 0.0f;

    public string m_cameraShakeEvent = "CameraShake";
    private bool m_enableCameraShake = false;
    private Vector3 m_cameraShakeOffset = Vector3.zero;
    private float m_cameraShakeTimer = 0.0f;
    /// <summary>
    /// The shake stops once its timer passes this; a negative value would let it run forever.
    /// </summary>
    private float m_cameraShakeTime = 0.05f;

    private int m_stageSize;
    private Rect m_stageRect;
    private Vector3 m_stageCenter;

    public bool m_realtime = true;
    private bool m_autoFixPosition = true;

    // Use this for initialization
    void Awake()
    {
        if (s_currCam == null)
        {
            s_currCam = this;
        }
        else
        {
            // Destroys only this component, not its GameObject; the return skips registering
            // listeners.
            GameObject.Destroy(this);
            return;
        }

        EventManager.AddEventListener(
            this.gameObject,
            m_closeUpEvent,
            OnCloseUpEvent);

        EventManager.AddEventListener(
            this.gameObject,
            m_cameraShakeEvent,
            OnCameraShakeEvent);
    }

    void OnDestroy()
    {
        EventManager.RemoveEventListener(
            this.gameObject,
            m_closeUpEvent,
            OnCloseUpEvent);

        EventManager.RemoveEventListener(
            this.gameObject,
            m_cameraShakeEvent,
            OnCameraShakeEvent);

        // Clears the singleton only when this instance owns it, so a destroyed duplicate cannot
        // unset the live camera.
        if (s_currCam == this)
        {
            s_currCam = null;
        }
    }

    bool OnCameraShakeEvent(
        string eventID,
        UnityEngine.Object origSource,
        bool paramBool,
        string paramString,
        params System.Object[] paramEX)
    {
        m_enableCameraShake = true;
        // Restarting the timer makes repeated events extend one shake rather than stack.
        m_cameraShakeTimer = 0.0f;
        return true;
    }

    bool OnCloseUpEvent(
        string eventID,
        UnityEngine.Object origSource,
        bool paramBool,
        string paramString,
        params System.Object[] paramEX)
    {
        MonoBehaviour monoB = origSource as MonoBehaviour;
        if (monoB != null)
        {
            m_closeUpFocus = monoB.transform.position;
        }

        // Nothing shown resets this, so from now on Update stops the realtime reframing.
        m_closeUp = true;
        return true;
    }

    void CalcCamera()
    {
        Vector3 distance = this.GetDistance();

        Vector3 focusPos = m_stageCenter + m_focusOffset;
        transform.position = focusPos;
        transform.eulerAngles = m_angle;
        // Translate moves in the camera's rotated local space, so a z of -200 backs the camera off
        // 200 units along its view direction from the focus.
        transform.Translate(distance);

        Debug.DrawLine(focusPos, focusPos + Vector3.forward * 2.0f, Color.red);
        Debug.DrawLine(focusPos, focusPos + Vector3.up * 2.0f, Color.green);
        Debug.DrawLine(focusPos, focusPos + Vector3.right * 2.0f, Color.blue);

        Vector3 bottomleft = new Vector3(m_stageRect.x, 0, m_stageRect.y);

        Debug.DrawLine(bottomleft, bottomleft + Vector3.forward, Color.red);
        Debug.DrawLine(bottomleft, bottomleft + Vector3.up, Color.green);
        Debug.DrawLine(bottomleft, bottomleft + Vector3.right, Color.blue);

        Vector3 topright = new Vector3(m_stageRect.xMax, 0, m_stageRect.yMax);

        Debug.DrawLine(topright, topright + Vector3.forward, Color.red);
        Debug.DrawLine(topright, topright + Vector3.up, Color.green);
        Debug.DrawLine(topright, topright + Vector3.right, Color.blue);
        
        Camera cam = this.gameObject.GetComponentInChildren<Camera>();
        if (cam)
        {
            cam.fieldOfView = m_fov;
        }
    }
	
	// Use this for initialization
    void Start()
    {
        GameObject gameObj = GameObject.FindGameObjectWithTag("PuzzleGame");
        PuzzleGameF game = gameObj != null ? gameObj.GetComponent<PuzzleGameF>() : null;

        // Replaces the serialized m_fov with the child camera's own field of view before the first
        // CalcCamera writes it back.
        Camera cam = this.gameObject.GetComponentInChildren<Camera>();
        if (cam)
        {
            m_fov = cam.fieldOfView;
        }

        if (game != null)
        {
            m_stageSize = Mathf.Max(game.m_mapWidth, game.m_mapLength);

            // Spans the first to the last cell centre, so 10 cells with a grid size of 2 give 18
            // units.
            float width = (game.m_mapWidth - 1) * game.m_gridSize;
            float length = (game.m_mapLength - 1) * game.m_gridSize;

            m_stageRect = new Rect(0, 0, width, length);
            m_stageCenter = new Vector3(width, 0, length) / 2.0f;
        }
        else
        {
            // Fallback to a 5-cell stage that is 75 units square.
            m_stageSize = 5;

            float temp = 15 * m_stageSize;
            m_stageRect = new Rect(0, 0, temp, temp);
            m_stageCenter = new Vector3(temp, 0, temp) / 2.0f;
        }

        CalcCamera();

        if (m_autoFixPosition)
        {
        }
    }

    Vector3 GetDistance()
    {
        Vector3 distance = m_distance;
        // Integer interpolation between min and max size with no clamping: defaults with stage
        // size 8 give 80*3/5 = 48, so z = -248; size 12 gives 112, and sizes below 5 move the
        // camera closer.
        if (!m_debugDist && (m_maxStageSize - m_minStageSize) > 0)
        {
            distance.z -= (m_maxDistOffset * (m_stageSize - m_minStageSize)) / (m_maxStageSize - m_minStageSize);
        }

        return distance;
    }

    // Update is called once per frame
    void Update()
    {
        if (m_sbEnable)
        {
            if (m_closeUp)
            {
                // Caps the blend at 1, so after about one second of deltaTime the close-up pose
                // holds steady.
                m_closeUpTimer = Mathf.Clamp01(m_closeUpTimer);

                Vector3 distance = GetDistance();

                Vector3 focusPos = m_stageCenter + m_focusOffset;
                Vector3 re = m_closeUpFocus + m_closeUpFocusOffset;
                transform.position = Vector3.Lerp(focusPos, re, m_closeUpTimer);
                transform.eulerAngles = Vector3.Lerp(m_angle, m_closeUpAngle, m_closeUpTimer);
                // The blended offset is applied along the blended rotation, the same way as in
                // CalcCamera.
                transform.Translate(Vector3.Lerp(distance, m_closeUpDistance, m_closeUpTimer));

                Debug.DrawLine(re, re + Vector3.forward * 2.0f, Color.red);
                Debug.DrawLine(re, re + Vector3.up * 2.0f, Color.green);
                Debug.DrawLine(re, re + Vector3.right * 2.0f, Color.blue);

                m_closeUpTimer += Time.deltaTime;
            }
            else if (m_realtime)
            {
                CalcCamera();
            }

            if (m_enableCameraShake)
            {
                // Each axis swings between -1 and 1 at 100 radians per second of shake time,
                // applied after the pose is set this frame.
                m_cameraShakeOffset.x = Mathf.Sin(m_cameraShakeTimer * 100.0f);
                m_cameraShakeOffset.y = Mathf.Cos(m_cameraShakeTimer * 100.0f);
                m_cameraShakeOffset.z = Mathf.Sin(m_cameraShakeTimer * 100.0f);

                transform.position += m_cameraShakeOffset;
                
                m_cameraShakeTimer += Time.deltaTime;

                if (m_cameraShakeTime >= 0.0f && m_cameraShakeTimer > m_cameraShakeTime)
                {
                    m_enableCameraShake = false;
                }
            }
        }
    }
}
