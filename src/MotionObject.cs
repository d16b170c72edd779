/*
 * Base component for an object that steps between cells of the puzzle grid. On Start it finds the
 * object tagged PuzzleGame, registers itself with its PuzzleGameF, and sets its cell from its
 * world position; OnDestroy unregisters it. Each frame UpdatePosition advances m_gridTimer, moves
 * the object from m_currGrid toward m_nextGrid, applies jump or fall height and turns the body. It
 * returns true once the timer reaches m_gridTaketime, and UpdateToNextGrid then moves both cells
 * one step along m_direction. CheckGround reads m_posGrid, which switches to the next cell halfway
 * through a step.
 */
using UnityEngine;

public class MotionObject : MonoBehaviour {
	public bool m_audoToward = true;	// 自動轉向
	public float m_turnAngleSpeed = 720.0f;	// 轉角速度(度/秒)

	public Animation m_animHandler;
	public float m_gridTaketime = 0.5f;	// 從一格走到另一格花的最大時間(秒)

	protected iVector3 m_currGrid = new iVector3();
	protected iVector3 m_nextGrid = new iVector3();	// 下一個位置
	protected iVector3 m_posGrid = new iVector3();	// 實際在Grid中的位置
	protected PuzzleDirection m_direction = PuzzleDirection.Stop;	// 運動方向
	protected float m_gridTimer = 0.0f;	// 控制走到下一格花的時間(秒)

	public AnimationCurve m_jumpCurve;		// 跳躍曲線ref
	public float m_jumpHeight = 15.0f;		// 跳躍高度
	public float m_fallGravity = 12.0f;		// 下墜重力
	public float m_groundLimit = -14.5f;	// 地板高度

	protected bool m_isFalling = false;		// Y軸下墜
	protected bool m_isJumping = false;		// Y軸跳起
	protected float m_fallSpeed = 0.0f;	// y pos falling speed

	protected bool m_isWallBouncing = false;	// 撞牆反彈
	protected bool m_isJumpDelay = false;	// 跳躍時等待落下，為保障安全所以要暫設
	protected bool m_isFallWater = false;		// 跌入染色水中

	protected bool m_stopUpdate = false;

	protected PuzzleGameF m_gameComp = null;


	/// MonoBehaviour methods
	public virtual void Awake()
	{

	}

	public virtual void OnDestroy() 
	{
		if( m_gameComp != null )
		{
			m_gameComp.RemoveMotionObject( this.gameObject );
		}
	}

	public virtual void Start()
	{
		GameObject game = GameObject.FindGameObjectWithTag("PuzzleGame");
		if( game != null )
		{
			m_gameComp = game.GetComponent<PuzzleGameF>();
		}


		if( m_gameComp != null )
		{
			m_gameComp.RegisterMotionObject( this.gameObject );

			if( m_animHandler == null )
			{
				m_animHandler = this.gameObject.GetComponentInChildren<Animation>();
			}

			// 初始格子
			float gridSize = m_gameComp.m_gridSize;
			// Adding half a cell before dividing rounds to the nearest cell: with gridSize 10,
			// x=14 gives 1.9 → 1 and x=16 gives 2.1 → 2. The int cast truncates toward zero, so
			// x=-8 gives -0.3 → 0.
			m_currGrid.x = (int)((this.transform.position.x + gridSize/2.0f)/gridSize);
			m_currGrid.y = 0;
			m_currGrid.z = (int)((this.transform.position.z + gridSize/2.0f)/gridSize);
			m_nextGrid = m_currGrid;
			m_posGrid = m_currGrid;
		}
	}

	/// Public interface
	// return true if update completed
	protected bool UpdatePosition()
	{
		// 計算位置及面相
		m_gridTimer += Time.deltaTime;
		float percentage = m_gridTimer/m_gridTaketime;
		// Past the midpoint of a bounce, the cells swap and the direction reverses, so the rest of
		// the step runs back to the cell the object started from. The lerp stays continuous: at
		// 0.6 the object was 60% toward the wall cell, and after the swap it is 40% toward it.
		if( m_isWallBouncing && percentage > 0.5f )	// Game no need motion object to notify game
		{
			// The bumped map element gets the direction from before the reversal.
			Telmeno.EventManager.SendObjectEvent( PuzzleGameF.Instance.m_mapElement[m_nextGrid.x,m_nextGrid.z].obj, "OnBumpWall", this.gameObject, true, string.Empty, new object[]{ m_direction }, Vector2.zero );
			
            m_isWallBouncing = false; //只設回半圈OK了，做動畫的就負責設回原狀
			// 交換位置
			iVector3 tmp = m_nextGrid;
			m_nextGrid = m_currGrid;
			m_currGrid = tmp;
			
			// 反向
			switch( m_direction )
			{
			case PuzzleDirection.Up:
				m_direction = PuzzleDirection.Down;
				break;
			case PuzzleDirection.Down:
				m_direction = PuzzleDirection.Up;
				break;
			case PuzzleDirection.Left:
				m_direction = PuzzleDirection.Right;
				break;
			case PuzzleDirection.Right:
				m_direction = PuzzleDirection.Left;
				break;
			}
		}

		// Y軸運動
		if( m_isJumping )	// Y軸跳起
		{
			Vector3 pos = this.transform.position;
			if( m_isFalling == false )
			{
				// While rising, the height follows the curve at the step's progress; with
				// m_isFalling also set, the curve is read backwards, from 1-percentage.
				pos.y = m_jumpCurve.Evaluate( percentage )*m_jumpHeight;
			}
			else
			{
				m_fallSpeed += m_fallGravity*Time.deltaTime;
				pos.y = m_jumpCurve.Evaluate( 1.0f-percentage )*m_jumpHeight;
			}

			this.transform.position = pos;

		}
		else if( m_isFalling )	// Y軸下墜
		{
			// In a free fall the speed grows by gravity every frame. The fall ends when y drops
			// below m_groundLimit, and y is clamped to that limit.
			m_fallSpeed += m_fallGravity*Time.deltaTime;
			Vector3 pos = this.transform.position;
			pos.y -= m_fallSpeed*Time.deltaTime;

			if( pos.y < m_groundLimit )
			{
				pos.y = m_groundLimit;
				m_isFalling = false;
			}

			this.transform.position = pos;
		}

		// 拼圖定位

		Vector3 start = new Vector3( m_currGrid.x*m_gameComp.m_gridSize, this.transform.position.y, m_currGrid.z*m_gameComp.m_gridSize );
		Vector3 end = new Vector3( m_nextGrid.x*m_gameComp.m_gridSize, this.transform.position.y, m_nextGrid.z*m_gameComp.m_gridSize );
		this.transform.position = Vector3.Lerp( start, end, percentage );

		// 轉向
		if( m_audoToward )
		{
			if( m_currGrid.x != m_nextGrid.x || m_currGrid.z != m_nextGrid.z ) // 移動中
			{
				TurnToward( (end-start).normalized );
			}
			else	// 停止時原地轉向，主要為轉向player
			{
				// Here both cells are the same, and the zero vector makes TurnToward fall back to
				// the facing given by m_direction.
				TurnToward( Vector3.zero );
			}
		}

		// 判斷方塊是否進入下一個grid
		if( percentage <= 0.5f )
		{
			m_posGrid = m_currGrid;
		}
		else 
		{
			m_posGrid = m_nextGrid;
		}

		if( m_gridTimer >= m_gridTaketime )
		{
			return true;	// update completed
		}

		return false;
	}

	/// <summary>
	/// m_nextGrid equals m_currGrid after the first line, so Stop leaves the object standing in
	/// place. Any other direction moves it exactly one cell.
	/// </summary>
	public void UpdateToNextGrid( PuzzleDirection nextDir = PuzzleDirection.Stop )
	{
		m_currGrid = m_nextGrid;
		if( nextDir != PuzzleDirection.Stop )
		{
			m_direction = nextDir;	// 中途改變方向
		}
		print( "PlayerGrid:" + m_currGrid.x + ", " + m_currGrid.y + ", " + m_currGrid.z  );

		// 計算下一個位子
		switch( m_direction )
		{
		case PuzzleDirection.Up:
			m_nextGrid.z++;
			break;
		case PuzzleDirection.Down:
			m_nextGrid.z--;
			break;
		case PuzzleDirection.Left:
			m_nextGrid.x--;
			break;
		case PuzzleDirection.Right:
			m_nextGrid.x++;
			break;
		}
	}

	protected void TurnToward( Vector3 dir, bool flashTurn = false )
	{
		// dir 無值時回復Grid朝向
		if( dir.x == 0.0f && dir.y == 0.0f && dir.z == 0.0f )
		{
			switch( m_direction )
			{
			case PuzzleDirection.Up:
				dir = Vector3.forward;	
				break;
			case PuzzleDirection.Down:
				dir = Vector3.back;	
				break;
			case PuzzleDirection.Left:
				dir = Vector3.left;	
				break;
			case PuzzleDirection.Right:
				dir = Vector3.right;	
				break;
			}
		}

		// 計算轉角
		Vector3 dirN = dir;
		dirN.y = 0.0f;
		dirN.Normalize();

		// 轉向依照local座標轉，有可能轉到x軸或z軸+-的方向
		Vector3 currDir = transform.localToWorldMatrix.GetColumn( 2 );
		currDir.y = 0.0f;
		currDir.Normalize();

		float axis = 1.0f;
		Vector3 v1 = transform.localToWorldMatrix.GetColumn( 0 );
		v1.y = 0;
		v1.Normalize();
		// A target behind the right axis lies to the left, so the rotation about Y is negative.
		if( Vector3.Dot( dirN, v1 ) < 0.0f )
		{
			axis = -1.0f;
		}

		// 轉向
		float angle = Vector3.Angle( currDir, dirN );
		// Each frame the turn is capped: at 720°/s and a delta of 0.02 s the limit is 14.4°.
		// flashTurn turns the full angle at once.
		float toMove = m_turnAngleSpeed*Time.deltaTime;
		if( angle < toMove || flashTurn )
		{
			transform.Rotate( new Vector3( 0.0f, axis*angle, 0.0f ) );
		}
		else
		{
			transform.Rotate( new Vector3( 0.0f, axis*toMove, 0.0f ) );
		}
	}

	protected bool CheckGround()
	{
		// Positions more than half a cell below zero lie outside the map.
		if( this.transform.position.x < -m_gameComp.m_gridSize/2.0F || this.transform.position.z < -m_gameComp.m_gridSize/2.0F )
		{
			return false;
		}
		
		if( m_posGrid.x >= m_gameComp.m_mapWidth || m_posGrid.z >= m_gameComp.m_mapLength ) 
		{
			return false;	// out of Grid
		}
		
		if( m_isJumpDelay )		// 由高空跳落格子空檔時還要落下一段距離
		{
			return true;
		}
		
		// 判斷高度
		if( m_posGrid.x == m_nextGrid.x && m_posGrid.z == m_nextGrid.z )
		{
			switch( PuzzleGameF.Instance.m_mapGround[m_posGrid.x,m_posGrid.z].type )
			{
			case GroundType.Hole:
				m_isFallWater = false;
				return false;
				
			case GroundType.DyeWater:
				m_isFallWater = true;
				return false;
			}
		}
		
		return true;	// 高度未超過
	}

	protected void PlayAnimation( AnimationClip nextAnim, float fadeTime = 0.0f, bool forceFromBegin = false )
	{
		if( m_animHandler != null )
		{
			m_animHandler.CrossFade( nextAnim.name, fadeTime );
			if( forceFromBegin )
			{
				// The state time is reset to 0, so a clip that is already playing starts over
				// instead of going on.
				if( m_animHandler[nextAnim.name] != null )
				{
					m_animHandler[nextAnim.name].time = 0.0f;
				}
			}
		}
	}

	protected void PlayEffect( GameObject effectObj, bool isPlay ) 
	{
		if( effectObj != null ) 
		{
			// An active effect plays or stops its particle system, children included. An inactive
			// one is cloned at this object's pose instead, and isPlay is then ignored.
			if( effectObj.activeInHierarchy ) {
				if( effectObj.particleSystem != null ) {
					if( isPlay ) {
						effectObj.particleSystem.Play( true );
					} else {
						effectObj.particleSystem.Stop( true );
					}
				}
			} 
			else {
				Instantiate( effectObj, transform.position, transform.rotation );
			}
		}
	}
}
