/*
 * Moves a UI object along curve-shaped paths over totalTime and can fade its UIPanel, then sends
 * doneEvent and disables itself. A Setup overload must be called first. The overloads taking only
 * a start use relative mode, where curve values are offsets from the start. The others interpolate
 * toward an end point that may follow a Transform.
 */
using UnityEngine;
using Telmeno;

public class FloatingUI : MonoBehaviour
{
	private AnimationCurve xCurve;
	private AnimationCurve yCurve;
	private AnimationCurve alphaCurve;
	private Vector3 startPos;
	private Vector3 endPos;
	private Transform startTrans;
	private Transform endTrans;
	private Vector3 startOffset;
	private Vector3 endOffset;
	private float currTime;
	private float totalTime = 1.0f;

	private bool relativePos;

	private string doneEvent;

	private UIPanel panel;
	
	void Start()
	{
		if(panel == null)
		{
			panel = GetComponent<UIPanel>();
		}
	}

	public void Setup(AnimationCurve _xCurve, AnimationCurve _yCurve, Vector3 _startPos, Transform _endTrans, float _totalTime, string _doneEvent, AnimationCurve _alphaCurve)
	{
		xCurve = _xCurve;
		yCurve = _yCurve;
		alphaCurve = _alphaCurve;
		startPos = _startPos;
		if(_endTrans != null)
		{
			endTrans = _endTrans;
			endPos = endTrans.position;
		}
		else
		{
			// Without an end Transform, start and end coincide, so the object does not move in x
			// or y.
			endPos = startPos;
		}
		totalTime = _totalTime;
		doneEvent = _doneEvent;
		
		currTime = 0.0f;
	}

	public void Setup(AnimationCurve _xCurve, AnimationCurve _yCurve, Vector3 _startPos, Vector3 _endPos, float _totalTime, string _doneEvent, AnimationCurve _alphaCurve)
	{
		xCurve = _xCurve;
		yCurve = _yCurve;
		alphaCurve = _alphaCurve;
		startPos = _startPos;
		endPos = _endPos;
		totalTime = _totalTime;
		doneEvent = _doneEvent;
		
		currTime = 0.0f;
	}
	
	public void Setup(AnimationCurve _xCurve, AnimationCurve _yCurve, Vector3 _startPos, float _totalTime, string _doneEvent, AnimationCurve _alphaCurve)
	{
		xCurve = _xCurve;
		yCurve = _yCurve;
		alphaCurve = _alphaCurve;
		startPos = _startPos;
		totalTime = _totalTime;
		doneEvent = _doneEvent;
		
		currTime = 0.0f;
		relativePos = true;
	}

	public void Setup(AnimationCurve _xCurve, AnimationCurve _yCurve, Transform _startTrans, Vector3 _startOffset, float _totalTime, string _doneEvent, AnimationCurve _alphaCurve)
	{
		xCurve = _xCurve;
		yCurve = _yCurve;
		alphaCurve = _alphaCurve;
		if(_startTrans != null)
		{
			startTrans = _startTrans;
			startPos = startTrans.position;
		}
		else
		{
			startPos = Vector3.zero;
		}
		startOffset = _startOffset;
		totalTime = _totalTime;
		doneEvent = _doneEvent;
		
		currTime = 0.0f;
		relativePos = true;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// A zero or negative totalTime yields t2 of 1, which jumps straight to the end state.
		float t2 = totalTime > 0.0f ? currTime / totalTime : 1.0f;
		if(panel && alphaCurve != null)
		{
			float alpha = alphaCurve == null ? panel.alpha : alphaCurve.Evaluate(t2);
			panel.alpha = Mathf.Clamp01(alpha);
		}

		// A missing curve means linear progress along that axis.
		float xScale = xCurve == null ? t2 : xCurve.Evaluate(t2);
		float yScale = yCurve == null ? t2 : yCurve.Evaluate(t2);
		
		if(relativePos)
		{
			if(UIRoot.list[0] != null)
			{
				float activeHeight = UIRoot.list[0].activeHeight;
				if(startTrans != null)
				{
					startPos = startTrans.position;
				}
				// Curve values are divided by the first UIRoot's activeHeight. For example, yScale
				// 100 with activeHeight 800 moves the object up 0.125 units.
				transform.position = startPos + new Vector3(xScale / activeHeight, yScale / activeHeight, 0.0f) + startOffset;
			}
		}
		else
		{
			if(endTrans != null)
			{
				endPos = endTrans.position;
			}
			Vector3 dir = endPos - startPos;
			// Each axis uses its own curve as a fraction of the start-to-end distance, while z is
			// interpolated linearly.
			float newX = startPos.x + dir.x * xScale;
			float newY = startPos.y + dir.y * yScale;
			Vector3 newPos = new Vector3(newX, newY, Mathf.Lerp(startPos.z, endPos.z, t2));
			transform.position = newPos;
		}
		currTime += TimeManager.adaptedDeltaTime;
		// After finishing, currTime resets, so enabling the component again replays the same
		// motion.
		if(currTime >= totalTime)
		{
			EventManager.SendObjectEvent(gameObject, doneEvent, this);
			this.enabled = false;
			currTime = 0.0f;
		}

	}
}
