/*
 * A floor tile that breaks some time after it is first stepped on. The first OnStepOver event sent
 * to its object starts a timer and plays particles, a child animation and an AudioTriggered event.
 * Once the timer passes m_destroyTaketime, Update maps the tile's position to a grid cell, clears
 * any arrow stored for that cell in PuzzleGameF's arrow map, and removes either the upper mesh or
 * the whole object.
 */
using UnityEngine;

public class FragileGround : MonoBehaviour {
	public GameObject m_upperMesh;
	public float m_destroyTaketime = 1.0f;
	public GameObject m_effectBreak;
	
	private float m_destroyTimer;
	private bool m_bStepOver = false;
	
	private void Awake() {
		Telmeno.EventManager.AddEventListener(gameObject, "OnStepOver", EventOnStepOver);
	}
	
	private void OnDestroy() {
		Telmeno.EventManager.RemoveEventListener(gameObject, "OnStepOver", EventOnStepOver);
	}
	
	// Use this for initialization
	void Start () {
		m_bStepOver = false;
	}
	
	private bool EventOnStepOver(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX) {
		// Acts only on the first step. Repeat events still return true but do not restart the
		// timer or the effects.
		if (!m_bStepOver) {
			m_destroyTimer = 0.0f;
			m_bStepOver = true;
			
			if (m_effectBreak != null && m_effectBreak.particleSystem != null) {
				m_effectBreak.particleSystem.Play(true);
			}
			
			Animation anim = GetComponentInChildren<Animation>();
			if (anim != null) {
				anim.Play();
			}
			
			Telmeno.EventManager.SendObjectEvent(gameObject, "AudioTriggered", gameObject, true, string.Empty, null, Vector2.zero);
		}
		
		return true;
	}
	
	// Update is called once per frame
	void Update () {
		if (m_bStepOver) {
			m_destroyTimer += Time.deltaTime;
			
			if (m_destroyTimer > m_destroyTaketime) {
				// destroy arrow
				PuzzleGameF pSystem = GameObject.FindGameObjectWithTag("PuzzleGame").GetComponent<PuzzleGameF>();
				iVector2 gridPos = new iVector2();
				// Adding half a cell before truncating rounds to the nearest cell. With m_gridSize
				// 10, x = 14 gives 19 / 10 = 1.9, which is cell 1, while x = 16 gives cell 2.
				gridPos.x = (int)((transform.position.x + pSystem.m_gridSize / 2.0f) / pSystem.m_gridSize);
				gridPos.y = (int)((transform.position.z + pSystem.m_gridSize / 2.0f) / pSystem.m_gridSize);
				
				if (PuzzleGameF.Instance.m_mapArrow[gridPos.x, gridPos.y].arrowID != -1) {
					Destroy(PuzzleGameF.Instance.m_mapArrow[gridPos.x, gridPos.y].obj);
					PuzzleGameF.Instance.m_mapArrow[gridPos.x, gridPos.y].arrowID = -1;
					
					PuzzleGameF.Instance.m_mapArrow[gridPos.x, gridPos.y].isOnce = false;
					PuzzleGameF.Instance.m_mapArrow[gridPos.x, gridPos.y].type = ArrowType.Empty;
				}
				
				// Disabling stops Update, so the cleanup runs once and the base object stays.
				// Without an upper mesh, the whole object is destroyed instead.
				if (m_upperMesh != null) {
					Destroy(m_upperMesh);
					enabled = false;
				} else {
					Destroy(gameObject);
				}
			}
		}
	}
}
