/*
 * A box that sits in PuzzleGameF's element map, slides one cell when pushed, and can fall into
 * holes or off the map edge. EventOnPush decides the move and updates the element and ground maps
 * at once. Update then slides the box from m_prevPos to the new cell over m_gridTaketime and rolls
 * the child mesh. CheckGround decides each frame whether the box still has ground. When it does
 * not, the box falls under gravity to m_groundLimit, where it either breaks and is destroyed or
 * stops updating.
 */
using UnityEngine;

public class PuzzlePushingBox : MonoBehaviour {
	public GameObject m_effectBreak;
	
	public float m_gridTaketime = 0.4f;
	public GameObject m_childMesh;
	public AnimationClip m_fallAnim;
	
	public float m_fallGravity = 98.0f;
	public GameObject m_destroyOnFall;
	public float m_groundLimit = -14.5f;
	
	public bool m_autoRotate = true;
	public string m_eventOnFall = string.Empty;
	
	public bool m_destroyOnOutRange = true;
	
	private float m_gridTimer;
	/// <summary>
	/// Cell of the hole this box is filling. CheckGround treats a y of -1 as no hole; otherwise it
	/// reports no ground on that cell, which starts the fall into the hole.
	/// </summary>
	private iVector3 m_fillPos = new iVector3(-1, -1, -1);
	
	private iVector3 m_currGrid;
	private Vector3 m_prevPos;
	private Vector3 m_origPosition;
	
	private bool m_isFalling = false;
	private bool m_endFalling = false;
	private bool m_setBroken = false;
	
	private float m_fallSpeed = 0.0f;
	
	private void Awake() {
		Telmeno.EventManager.AddObjectEventListener(gameObject, "OnPush", EventOnPush);
	}
	
	private void OnDestroy() {
		Telmeno.EventManager.RemoveObjectEventListener(gameObject, "OnPush", EventOnPush);
	}
	
	// Use this for initialization
	void Start () {
		// Nearest-cell rounding: with m_gridSize 10, x = 24 gives 29 / 10 = 2.9, which is cell 2.
		m_currGrid.x = (int)((transform.position.x + PuzzleGameF.Instance.m_gridSize / 2.0f) / PuzzleGameF.Instance.m_gridSize);
		m_currGrid.z = (int)((transform.position.z + PuzzleGameF.Instance.m_gridSize / 2.0f) / PuzzleGameF.Instance.m_gridSize);
		
		PuzzleGameF pSystem = GameObject.FindGameObjectWithTag("PuzzleGame").GetComponent<PuzzleGameF>();
		if (m_currGrid.x < 0 || m_currGrid.x >= pSystem.m_mapWidth || m_currGrid.z < 0 || m_currGrid.z >= pSystem.m_mapLength) {
			Destroy(gameObject);
			return;
		}
		
		if (PuzzleGameF.Instance == null || PuzzleGameF.Instance.m_mapGround == null) {
			Debug.LogWarning("PuzzleGameF exception!");
		} else {
			// When placed over a hole, the box leaves the element map and becomes the hole's
			// ground object with type Normal, so the cell counts as filled. It is then sunk to
			// m_groundLimit, and Update is disabled so it stays there.
			if (PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].type == GroundType.Hole) {
				// if under the hole then fall it.
				PuzzleGameF.Instance.m_mapElement[m_currGrid.x, m_currGrid.z].type = ElementType.None;
				PuzzleGameF.Instance.m_mapElement[m_currGrid.x, m_currGrid.z].obj = null;
				
				PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].type = GroundType.Normal;
				PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].obj = gameObject;
				
				Vector3 pos = transform.position;
				pos.y = m_groundLimit;
				transform.position = pos;
				
				enabled = false;
			}
		}
		
		m_prevPos = transform.position;
		m_origPosition = transform.position;
		
		// A full timer means no slide is pending at start; a push resets it to zero.
		m_gridTimer = m_gridTaketime;
	}
	
	private bool EventOnPush(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX) {
		// paramEX[0] must hold the push direction as a boxed int of a PuzzleDirection. Without
		// parameters, the push is refused.
		if (paramEX == null) {
			return false;
		} else {
			
			// The current cell is recomputed from the live position rather than taken from the
			// last push.
			m_currGrid.x = (int)((transform.position.x + PuzzleGameF.Instance.m_gridSize / 2.0f) / PuzzleGameF.Instance.m_gridSize);
			m_currGrid.z = (int)((transform.position.z + PuzzleGameF.Instance.m_gridSize / 2.0f) / PuzzleGameF.Instance.m_gridSize);
			
			iVector3 pos = m_currGrid;
			PuzzleDirection dir = (PuzzleDirection)(int)paramEX[0];
			switch (dir) {
			case PuzzleDirection.Up:
				pos.z ++;
				break;
				
			case PuzzleDirection.Down:
				pos.z --;
				break;
				
			case PuzzleDirection.Left:
				pos.x --;
				break;
				
			case PuzzleDirection.Right:
				pos.x ++;
				break;
				
			default:
				break;
			}
			
			// When pushed off the map, the box frees its cell but keeps m_currGrid outside the
			// map, so Update slides it over the edge. CheckGround then finds no ground, for
			// example once x drops below minus half a cell after a Left push from column 0, and
			// the box falls and breaks.
			if (pos.x < 0 || pos.x >= PuzzleGameF.Instance.m_mapWidth || pos.z < 0 || pos.z >= PuzzleGameF.Instance.m_mapLength) {
				// Pushed to outside
				m_setBroken = true;
				PuzzleGameF.Instance.m_mapElement[m_currGrid.x, m_currGrid.z].type = ElementType.None;
				PuzzleGameF.Instance.m_mapElement[m_currGrid.x, m_currGrid.z].obj = null;
				
				m_prevPos = transform.position;
				m_currGrid = pos;
				m_gridTimer = 0.0f;
				
				return true;
			}
			
			// A cell holding any of these elements stops the push and nothing changes. Other
			// element types fall through to the ground check.
			switch (PuzzleGameF.Instance.m_mapElement[pos.x, pos.z].type) {
			// blocked by another element.
			case ElementType.Goal:
			case ElementType.BrokenBox:
			case ElementType.PushingBox:
			case ElementType.BounceWall:
				return false;
			}
			
			switch (PuzzleGameF.Instance.m_mapGround[pos.x, pos.z].type) {
			// Pushing into a hole fills it: the hole becomes Normal ground owned by this box, and
			// m_fillPos marks the cell. CheckGround fails once the box's position rounds to that
			// cell, and the box drops in.
			case GroundType.Hole:				
				PuzzleGameF.Instance.m_mapElement[m_currGrid.x, m_currGrid.z].type = ElementType.None;
				PuzzleGameF.Instance.m_mapElement[m_currGrid.x, m_currGrid.z].obj = null;
				
				PuzzleGameF.Instance.m_mapGround[pos.x, pos.z].type = GroundType.Normal;
				PuzzleGameF.Instance.m_mapGround[pos.x, pos.z].obj = gameObject;
				
				m_currGrid = pos;
				m_fillPos = pos;

				m_prevPos = transform.position;
				m_gridTimer = 0.0f;
				break;
			
			// On walkable ground, the element record moves to the new cell and OnRunOver is
			// broadcast with the target cell's coordinates.
			case GroundType.Normal:
			case GroundType.OnceGround:
			case GroundType.JumpGear:
			case GroundType.Portal:
				PuzzleGameF.Instance.m_mapElement[m_currGrid.x, m_currGrid.z].type = ElementType.None;
				PuzzleGameF.Instance.m_mapElement[m_currGrid.x, m_currGrid.z].obj = null;
				
				PuzzleGameF.Instance.m_mapElement[pos.x, pos.z].type = ElementType.PushingBox;
				PuzzleGameF.Instance.m_mapElement[pos.x, pos.z].obj = gameObject;
				
				m_currGrid = pos;
				
				Telmeno.EventManager.Broadcast("OnRunOver", gameObject, true, string.Empty, new object[] {pos.x, pos.z}, Vector2.zero);
				
				m_prevPos = transform.position;
				m_gridTimer = 0.0f;
				break;
			
			// Other ground types leave the box in place, though the push still returns true.
			default:
				break;
			}
		}
		return true;
	}
	
	private bool CheckGround() {
		// This guard is needed because the int cast truncates toward zero. With m_gridSize 10, x =
		// -6 would give (-6 + 5) / 10 = -0.1, which is cell 0, although the box is off the map.
		if (transform.position.x < -PuzzleGameF.Instance.m_gridSize / 2.0f || transform.position.z < -PuzzleGameF.Instance.m_gridSize / 2.0f) {
			return false;
		}
		
		int posX = (int)((transform.position.x + PuzzleGameF.Instance.m_gridSize / 2.0f) / PuzzleGameF.Instance.m_gridSize);
		int posZ = (int)((transform.position.z + PuzzleGameF.Instance.m_gridSize / 2.0f) / PuzzleGameF.Instance.m_gridSize);
		
		// Sent on every call, even for cells past the far edge, because the range test comes after
		// it.
		Telmeno.EventManager.Broadcast("OnRunOver", gameObject, true, string.Empty, new object[] {posX, posZ}, Vector2.zero);
		
		if (posX >= PuzzleGameF.Instance.m_mapWidth || posZ >= PuzzleGameF.Instance.m_mapLength) {
			return false;
		}
		
		if (posX == m_fillPos.x && posZ == m_fillPos.z && m_fillPos.y != -1) {
			return false;
		}

		return true;
	}
	
	// Update is called once per frame
	void Update () {
		// Slide step: with m_gridTaketime 0.4 and a 0.1 s frame, the first frame moves the box a
		// quarter of the way. The last frame is clamped to exactly 1.
		if (m_gridTimer < m_gridTaketime) {
			m_gridTimer += Time.deltaTime;
			
			float lerpVal = m_gridTimer / m_gridTaketime;
			if (m_gridTimer >= m_gridTaketime)
				lerpVal = 1.0f;
			
			// Height comes from the current position, so the slide does not undo a fall in
			// progress.
			Vector3 targetPos = new Vector3(m_currGrid.x * PuzzleGameF.Instance.m_gridSize, transform.position.y, m_currGrid.z * PuzzleGameF.Instance.m_gridSize);
			
			transform.position = Vector3.Lerp(m_prevPos, targetPos, lerpVal);
			
			if (m_childMesh != null && m_autoRotate) {
				float diffX = transform.position.x - m_origPosition.x;
				float diffZ = transform.position.z - m_origPosition.z;
				// The roll follows total travel since spawn, with one cell giving 180 degrees; two
				// cells in +x give angleZ 360.
				float angleZ = diffX * 180.0f / PuzzleGameF.Instance.m_gridSize;
				float angleX = diffZ * 180.0f / PuzzleGameF.Instance.m_gridSize;
				
				Quaternion targetRot = Quaternion.Euler(new Vector3(angleX, 0.0f, -angleZ));
				
				m_childMesh.transform.rotation = targetRot;
			}
		}
		
		if (m_isFalling) {
			// Speed grows by gravity before the position step. With gravity 98 and a 0.02 s frame,
			// the first frame gives a speed of 1.96 and a drop of about 0.04.
			m_fallSpeed += m_fallGravity * Time.deltaTime;
			
			Vector3 pos = transform.position;
			pos.y -= m_fallSpeed * Time.deltaTime;
			if (pos.y <= m_groundLimit) {
				pos.y = m_groundLimit;
				m_isFalling = false;		
				m_endFalling = true;		
			}
			
			transform.position = pos;
		} else if (!m_endFalling) {
			// Ground is checked only until the fall starts, and never after the fall has ended.
			if (!CheckGround()) {
				m_isFalling = true;
				
				if (m_fallAnim != null) {
					GetComponentInChildren<Animation>().CrossFade(m_fallAnim.name, 0.1f);
				}
				
				if (m_destroyOnFall != null) {
					Destroy(m_destroyOnFall);
				}
				
				// The configured m_eventOnFall is sent when it is set.
				if (m_eventOnFall != string.Empty) {
					Telmeno.EventManager.SendObjectEvent(gameObject, m_eventOnFall, gameObject, true, string.Empty, null, Vector2.zero);
				}
			}
		} else {
			// After landing, a box pushed off the map spawns its break effect five units up, and
			// that effect is removed when its duration ends. Any other box just stops updating and
			// stays at m_groundLimit.
			if (m_setBroken && m_destroyOnOutRange) {
				GameObject effect = (GameObject)Instantiate(m_effectBreak, transform.position + new Vector3(0.0f, 5.0f, 0.0f), m_effectBreak.transform.rotation);
				effect.particleSystem.Play(true);
				Destroy(effect, m_effectBreak.particleSystem.duration);
				
				// destroy ourselves after the fall is done.
				Destroy(gameObject);
			} else {
				enabled = false;
			}
		}
	}
}
