using UnityEngine;
using System.Collections;

public class DORTARENCamera : MonoBehaviour
{
    /// <summary>
    /// Victory and PlayerDead interpolate, then settle in EndZoom. This class never returns to
    /// Normal, so manual zoom and further Victory or PlayerDead calls are ignored after that.
    /// </summary>
    enum ScenePhase
    {
        Normal,
        GoToPlayer,
        EndZoom,
        GoToPlayerDead
    }
    public Transform followTarget;	// The transform that we want the camera to follow
    public Transform followTargetB;	// The transform that we want the camera to follow

    public float distance = 6.0f;
    /// <summary>
    /// distance starts at 6, below this minimum. Clamping happens only on manual zoom and with two
    /// targets.
    /// </summary>
    public float m_DistanceMin = 100.0f;
    public float m_DistanceMax = 350.0f;

    public Vector3 angle = new Vector3(50, 0, 0);

    public float focusSpeed;
    public float focusSpeedDist = 1.0f;
    public float focusSpeedMax = 7.0f;

    public float m_vicZoomTime = 1.0f;
    public float m_victoryDis = 100.0f;
    public Vector3 m_victoryAngle = new Vector3(35, 0, 0);
    public float m_deadZoomTime = 0.5f;
    public float m_deadZoomDis = 100.0f;

    private Vector3 currFocus;

    public Transform followMe;
    public float followMeDist = -100.0f;
    public Vector3 followMeAngle = new Vector3(90, 0, 180);

    // Use this for initialization
    void Start()
    {
        if (followTarget)
        {
            if (followTargetB)
            {
                // With two targets the camera centres on their midpoint.
                transform.position = (followTarget.position + followTargetB.position) / 2.0f;
            }
            else
            {
                transform.position = followTarget.position;
            }
        }
        currFocus = transform.position;
        m_currPhase = ScenePhase.Normal;
    }

    public IEnumerator bounce()
    {
        while (true)
        {
            // distance swings between 5 and 10 and back, once a second. It never ends by itself.
            distance = 5 + Mathf.PingPong(Time.time * 10, 5);
            yield return null;
        }
    }

    void ZoomIn(bool bHit)
    {
        if (bHit == false)
        {
            return;
        }

        // If nothing is tagged Player, the current target is kept.
        GameObject tempObj = GameObject.FindWithTag("Player");
        if (tempObj != null)
        {
            followTarget = tempObj.transform;
        }
    }
    void ZoomOut(bool bHit)
    {
        if (bHit == false)
        {
            return;
        }

        // With no target, Update leaves the camera where it is placed here.
        followTarget = null;

        //hard code, be carefull, this is x  stage coordinate
        transform.position = new Vector3(-35.0f, 275.0f, -185.0f);
        // The focus is reset so a later target eases in from this point.
        currFocus = transform.position;
    }


    void DisZoomIn()
    {
        if (m_currPhase != ScenePhase.Normal)
        {
            return;
        }

        distance -= 5.0f;
        if (distance < m_DistanceMin)
        {
            distance = m_DistanceMin;
        }
    }

    void DisZoomOut()
    {
        if (m_currPhase != ScenePhase.Normal)
        {
            return;
        }

        distance += 5.0f;
        if (distance > m_DistanceMax)
        {
            distance = m_DistanceMax;
        }
    }
    private float m_zoomFromDis;
    private Vector3 m_zoomFromAngle;
    ScenePhase m_currPhase;
    private float stateTimer;

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    void Victory()
    {
        if (m_currPhase != ScenePhase.Normal)
        {
            return;
        }

        m_zoomFromDis = distance;
        // PlayerDead saves only the distance, since it leaves the angle alone.
        m_zoomFromAngle = angle;

        stateTimer = 0;

        m_currPhase = ScenePhase.GoToPlayer;
    }

    void PlayerDead()
    {
        if (m_currPhase != ScenePhase.Normal)
        {
            return;
        }

        m_zoomFromDis = distance;

        stateTimer = 0;

        m_currPhase = ScenePhase.GoToPlayerDead;
    }

    void Update()
    {
        if (m_currPhase == ScenePhase.GoToPlayer)
        {
            stateTimer += Time.deltaTime;

            // per is elapsed time over duration, capped at 1. For example, 0.25 s into a 1.0 s
            // zoom sits 25% of the way to the victory values.
            float per = stateTimer / m_vicZoomTime;
            if (per > 1.0f)
            {
                per = 1.0f;

                m_currPhase = ScenePhase.EndZoom;
            }
            angle = Vector3.Lerp(m_zoomFromAngle, m_victoryAngle, per);

            distance = Mathf.Lerp(m_zoomFromDis, m_victoryDis, per);
        }
        else if (m_currPhase == ScenePhase.GoToPlayerDead)
        {
            stateTimer += Time.deltaTime;

            float per = stateTimer / m_deadZoomTime;
            if (per > 1.0f)
            {
                per = 1.0f;

                m_currPhase = ScenePhase.EndZoom;
            }

            distance = Mathf.Lerp(m_zoomFromDis, m_deadZoomDis, per);
        }

        if (followTarget)
        {
            Vector3 v;
            if (followTargetB == null)
            {
                v = followTarget.position - currFocus;
            }
            else
            {
                v = (followTarget.position + followTargetB.position) / 2.0f - currFocus;
                // Two targets: distance is 5 times their separation, clamped to [min, max]. 30
                // apart gives 150; 10 apart gives 50, clamped up to 100. This overrides manual
                // zoom and the victory and dead zooms every frame.
                distance = (followTarget.position - followTargetB.position).magnitude * 5.0f;
                if (distance < m_DistanceMin)
                {
                    distance = m_DistanceMin;
                }
                else if (distance > m_DistanceMax)
                {
                    distance = m_DistanceMax;
                }

            }

            float distanceV = v.magnitude;
            float step = distanceV / focusSpeedDist;
            // Speed rises linearly with the gap and has no upper cap. With focusSpeed 1,
            // focusSpeedDist 1, focusSpeedMax 7 and a gap of 2, the focus moves at 1 + 2×6 = 13
            // units/s.
            float focusSpeedT = Time.deltaTime * (focusSpeed + step * (focusSpeedMax - focusSpeed));

            // Once the remaining gap is no bigger than one step, the focus stops rather than
            // snapping onto the target.
            if (distanceV > focusSpeedT)
            {
                currFocus = currFocus + focusSpeedT * v.normalized;
            }

            transform.position = currFocus;
            transform.eulerAngles = angle;

            // Backs away along the camera's own forward axis after the angle is applied.
            transform.Translate(0, 0, -distance);

            Debug.DrawLine(transform.position, currFocus);
        }

        // followMe copies the camera rotation plus its offset angle, then moves followMeDist along
        // its own local Y.
        if (followMe)
        {
            followMe.eulerAngles = transform.eulerAngles;
            followMe.eulerAngles += followMeAngle;
            followMe.position = transform.position;
            followMe.Translate(0, followMeDist, 0);
        }
    }
}
