/*
 * Plays a panel's entry effects when it wakes and its exit effects when Out runs from OnEvent,
 * then recycles or destroys the object. Awake records the panel's starting alpha and collects
 * UIAnchor components on direct children, then calls In. In and Out run the same steps in mirror
 * form: a sound, a timed input lock, the Animation clip at reversed or forward speed, anchor
 * slides and scales through MoveIn, and a panel fade. Out also schedules DelayDelete. origDataDict
 * caches original alphas, offsets, scales and slide distances, so a pooled object replays from its
 * first layout. moveInSet tracks anchors still sliding in, and Update broadcasts moveInDone once
 * it empties.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class QuickPanel
	: Telmeno.EventListener
{
	public bool animInOut = true;
	public bool autoTranslate = true;
	public bool autoScale = true;
	public bool fadeInOut;
	public string inSound = "UI_In";
	public string outSound = "UI_Out";
	public bool enableIn = true;
	public bool enableOut = true;
	public Telmeno.EventArray moveInDone;
	private HashSet<GameObject> moveInSet; // 用于记录需要等待移动入场的组件
	/// <summary>
	/// Starts true, so Update broadcasts moveInDone on the first frame when nothing slides in.
	/// MoveIn sets it true again for each anchor it adds.
	/// </summary>
	private bool startMoveIn = true;
	
	/// <summary>
	/// Set slightly longer than the 0.4 second fade and move times, so input stays locked until
	/// those effects end.
	/// </summary>
	private float autoLockTime = 0.45f;
	private float fadeInTime = 0.4f;
	private float fadeOutTime = 0.4f;
	/// <summary>
	/// Equals fadeOutTime and moveOutTime, so the object is removed only after its exit effects
	/// have run.
	/// </summary>
	private float delayDelete = 0.4f;
	private float moveInTime = 0.4f;
	private float moveOutTime = 0.4f;
	private float outAlpha=0;
	/// <summary>
	/// Target alpha for FadeIn. Awake overwrites it with the panel's recorded alpha.
	/// </summary>
	private float inAlpha=1;

	private UIPanel panel;
	private List<UIAnchor> anchorList;
	/// <summary>
	/// One cache shared by the panel, the faded widgets and the anchors. The first value recorded
	/// for each key is the one restored on every later entry or exit.
	/// </summary>
	private Dictionary<MonoBehaviour, OrigData> origDataDict;

	[ContextMenu("Refresh Panel")]
	private void RefreshPanel()
	{
		transform.localScale = Vector3.one;
	}

	void Awake()
	{
		Register();

		if (origDataDict == null)
		{
			origDataDict = new Dictionary<MonoBehaviour, OrigData>();
		}

		// 搜索UIPanel组件记录下原始alpha值。
		// 话说Awake不是最好的初始化UIAnchor的时机，最好放到Start或FixedUpdate中（如果要等所有Awake调用完才调用）。
		this.panel = GetComponent<UIPanel>();
		if (this.panel != null)
		{
			// If the panel already has a recorded alpha, that alpha is restored instead of storing
			// the current one, which a fade-out may have lowered.
			if (origDataDict.ContainsKey(panel))
			{
				this.panel.alpha = origDataDict[panel].origAlpha;
			}
			else
			{
				OrigData data = new OrigData(this.panel.alpha);
				origDataDict.Add(this.panel, data);
			}
				
			this.inAlpha = this.panel.alpha;
		}

		// 搜索UIAnchor组件记录下来，out时挨个移出来。
		if (animation == null)
		{
            if (anchorList == null)
            {
                anchorList = new List<UIAnchor>();
                int l = transform.childCount;
                for (int i = 0; i < l; ++i)
                {
                    Transform child = transform.GetChild(i);
                    if (child != null)
                    {
                        UIAnchor a = child.GetComponent<UIAnchor>();
                        if (a != null)
                            anchorList.Add(a);
                    }
                }
            }
		}

		// Every Awake starts the entry effects, so a panel animates in as soon as it is created.
		In();

		//动态创建的recyle 类型 notice 需要由 一次创建 多次重用
		if (this.gameObject && RecyclePool.IsRecycleItem (this.gameObject.name)) 
		{
			// Pooled objects listen for StartRise so they can replay In each time they are reused.
			Telmeno.EventManager.AddEventListener(this.gameObject, "StartRise", EventStartRise);
		}
	}

	protected override void OnEvent()
	{
		Out();
	}

	void In()
	{
		if ( !enableIn )
			return ;
		
		// The sound plays only when at least one procedural effect is on. An Animation clip alone
		// stays silent.
		if (autoTranslate || autoScale || fadeInOut)
		{
			PlaySound(true);
		}
		StartCoroutine(AutoLock());

		if (animation != null)
		{
			string clipName = animation.clip.name;
			if (clipName!=null && animInOut)
			{
				SetAnimInfo info = new SetAnimInfo(clipName);
				info.overrideSpeed = true;
				// In requests speed -1 and Out requests speed 1, so a single clip serves both
				// entry and exit.
				info.speed = -1f;
				AnimHandler.SetAnim(gameObject,info);
			}
		}
		MoveIn(true);

		if (fadeInOut && this.panel != null)
		{
			StartCoroutine(FadeIn());
		}
	}

	void Out()
	{
		if ( !enableOut )
			return ;
		
		if (autoTranslate || autoScale || fadeInOut)
		{
			PlaySound(false);
		}
		StartCoroutine(AutoLock());

		if (animation != null)
		{
			string clipName = animation.clip.name;
			if (clipName!=null && animInOut)
			{
				SetAnimInfo info = new SetAnimInfo(clipName);
				info.overrideSpeed = true;
				info.xfadeTime = 0.2f;
				info.speed = 1f;
				AnimHandler.SetAnim(gameObject,info);
			}
		}
		MoveIn(false);

		if (fadeInOut && this.panel != null)
		{
			StartCoroutine(FadeOut());
		}
		// DelayDelete starts on every Out, whether or not any fade or slide runs.
		StartCoroutine(DelayDelete());
	}

	IEnumerator AutoLock()
	{
		GameObject go = this.panel != null ? panel.gameObject : gameObject;
		// The lock key is built from the object's name. The unlock after the loop and the unlock
		// in OnDestroy use the same key, so a panel destroyed mid-lock is still released.
		Telmeno.UILocker.LockRecursive(go, "QuickPanel-" + gameObject.name, true);

		float timer = 0f;
		while (timer <= autoLockTime)
		{
			timer += GetDeltaTime();
			yield return null;
		}
		Telmeno.UILocker.LockRecursive(go, "QuickPanel-" + gameObject.name, false);
	}

	IEnumerator FadeIn()
	{
		float timer = 0f;
		while (timer <= fadeInTime)
		{
			float factor = 1f;
			if( fadeInTime > 0 )
			{
				factor = timer / fadeInTime;
			}
			// Example: outAlpha 0, inAlpha 1 and timer 0.2 of 0.4 give factor 0.5, so alpha is
			// 0.5.
			float alpha = this.outAlpha + (this.inAlpha - this.outAlpha) * factor;
			if (this.panel != null)
			{
				this.panel.alpha = alpha;
			}
			timer += GetDeltaTime();
			yield return null;
		}

		// The loop can stop before factor reaches exactly 1, so the end value is set explicitly.
		if (this.panel != null)
		{
			this.panel.alpha = this.inAlpha;
		}
	}

	IEnumerator FadeOut()
	{
		float timer = 0f;
		while (timer <= fadeOutTime)
		{
			float factor = 1f;
			if( fadeOutTime > 0 )
			{
				factor = timer / fadeOutTime;
			}
			// Mirror of FadeIn: with timer 0.1 of 0.4, factor is 0.25, so alpha is 0.75.
			float alpha = this.outAlpha + (this.inAlpha - this.outAlpha) * (1f - factor);
			if (this.panel != null)
			{
				this.panel.alpha = alpha;
			}
			timer += GetDeltaTime();
			yield return null;
		}

		if (this.panel != null)
		{
			this.panel.alpha = this.outAlpha;
		}
	}

	IEnumerator FadeWidget(UIWidget widget, bool fadeIn, float fadeTime)
	{
		// MoveIn restores the recorded alpha just before starting this coroutine, so alphaIn is
		// the widget's original alpha, not a faded one.
		float alphaIn = widget != null ? widget.alpha : 1f;
		float alphaOut = 0f;

		float timer = 0f;
		while (timer <= fadeTime)
		{
			float factor = 1f;
			if( fadeTime > 0 )
			{
				factor = timer / fadeTime;
			}
			// A fade-in ramps from 0 up to alphaIn. A fade-out ramps from alphaIn down to 0.
			float alpha = alphaOut + (alphaIn - alphaOut) * (fadeIn ? factor : (1f - factor));
			if (widget != null)
			{
				widget.alpha = alpha;
			}
			timer += GetDeltaTime();
			yield return null;
		}

		if (widget != null)
		{
			widget.alpha = fadeIn ? alphaIn : alphaOut;
		}
	}

	IEnumerator DelayDelete()
	{
		float timer = 0f;
		while (timer <= delayDelete)
		{
			timer += GetDeltaTime();
			yield return null;
		}

		// Objects whose names the pool recognises are returned to it for reuse. All others are
		// destroyed.
		if (RecyclePool.IsRecycleItem(this.gameObject.name))
		{
			RecyclePool.RecycleItem(this.gameObject);
		}
		else
		{
			Destroy(this.gameObject);
		}
	}

	void OnDestroy()
	{
		Del();

		GameObject go = this.panel != null ? panel.gameObject : gameObject;
		Telmeno.UILocker.LockRecursive(go, "QuickPanel-" + gameObject.name, false);

		// The listener added in Awake is removed, so no StartRise callback reaches a destroyed
		// object.
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "StartRise", EventStartRise);
	}

	void Update()
	{
		if (startMoveIn)
		{
			// Once every tracked anchor has finished or no anchor slides, moveInDone fires once
			// and startMoveIn turns off.
			if (moveInSet == null || moveInSet.Count <= 0)
			{
				moveInDone.Broadcast(gameObject, this);
				startMoveIn = false;
			}
			else
			{
				// An anchor destroyed mid-move never reaches MoveAnchor's Remove, so dead entries
				// are pruned here to let the broadcast happen. They are gathered first because a
				// HashSet cannot be changed while it is being enumerated.
				List<GameObject> destroyList = new List<GameObject>();
				foreach (GameObject go in moveInSet)
				{
					if (go == null)
					{
						destroyList.Add(go);
					}
				}
				foreach (GameObject go in destroyList)
				{
					moveInSet.Remove(go);
				}
			}
		}
	}

	/// <summary>
	/// Handles both directions: true slides anchors in from their screen side, false slides them
	/// out toward it.
	/// </summary>
	void MoveIn(bool moveIn = true)
	{
		if (!autoTranslate)
			return;

		// 动画资料需要重新Recycle了
		if (this.origDataDict == null)
		{
			this.origDataDict = new Dictionary<MonoBehaviour, OrigData>();
		}

		if (anchorList != null)
		{
			foreach (UIAnchor a in anchorList)
			{
				// An anchor with a UIStretch beneath it also fades all its child widgets. Each
				// widget's alpha is restored from the cache first, so repeated calls start from
				// the same value.
				UIStretch stretch = a.GetComponentInChildren<UIStretch>();
				if (stretch != null)
				{
					// 背景panel用UIStretch对象实现淡入淡出效果.
					UIWidget[] widgets = a.gameObject.GetComponentsInChildren<UIWidget>();
					if (widgets != null)
					{
						for (int j = 0; j < widgets.Length; ++j)
						{
							UIWidget widget = widgets[j];

							if (origDataDict.ContainsKey(widget))
							{
								widget.alpha = origDataDict[widget].origAlpha;
							}
							else
							{
								OrigData data = new OrigData(widget.alpha);
								this.origDataDict.Add(widget, data);
							}
							
							StartCoroutine(FadeWidget(widget, moveIn, moveIn ? this.fadeInTime : this.fadeOutTime));
						}
					}
				}

				// Anchor归位
				float pixelWidth = 0f;
				float pixelHeight = 0f;

				if (origDataDict.ContainsKey(a))
				{
					pixelWidth = origDataDict[a].maxWidth;
					pixelHeight = origDataDict[a].maxHeight;

					a.transform.localScale = 	origDataDict[a].origScale;
					a.pixelOffset = origDataDict[a].pixelOffset;
				}
				else
				{
					UIWidget[] widgets = a.GetComponentsInChildren<UIWidget>();
					if (widgets != null)
					{
						int fixHeight = UIRoot.list.Count > 0 ? UIRoot.list[0].activeHeight : 720;
						// Example: a 1080 pixel screen with activeHeight 720 gives scale 1.5. A
						// 200-wide widget at local x -300 under a Right anchor becomes 300 wide at
						// x -450, so the side rule gives 150 + 450 = 600 pixels.
						float scale = (float)Screen.height / fixHeight;

						for (int j = 0; j < widgets.Length; ++j)
						{
							// 这里主要考虑到UIAnchor的Side设置问题。
							UIWidget itemWidget = widgets[j];

							// 坐标
							Vector3 localPosition = a.transform.InverseTransformPoint(itemWidget.transform.position);
							localPosition.x *= scale;
							localPosition.y *= scale;

							// 尺寸
							float width = itemWidget.width * scale;
							float height = itemWidget.height * scale;

							switch (a.side)
							{
							case UIAnchor.Side.Right:
							case UIAnchor.Side.TopRight:
								pixelWidth = Mathf.Max((width / 2) - localPosition.x, pixelWidth);
								break;
							case UIAnchor.Side.Left:
							case UIAnchor.Side.TopLeft:
								pixelWidth = Mathf.Max((width / 2) + localPosition.x, pixelWidth);
								break;
							case UIAnchor.Side.Top:
								pixelHeight = Mathf.Max((height / 2) - localPosition.y, pixelHeight);
								break;
							case UIAnchor.Side.Bottom:
							case UIAnchor.Side.BottomLeft:
							case UIAnchor.Side.BottomRight:
								pixelHeight = Mathf.Max((height / 2) + localPosition.y, pixelHeight);
								break;
							}
							// Every widget's own width and height also set a floor on the
							// distance, whatever the anchor's side.
							pixelWidth = Mathf.Max(width, pixelWidth);
							pixelHeight = Mathf.Max(height, pixelHeight);
						}

						// Stored only on this first pass, so later calls reuse the same distance
						// even if the screen or widgets change.
						OrigData data = new OrigData(pixelWidth, pixelHeight, a.pixelOffset, a.transform.localScale);
						origDataDict.Add(a, data);
					}
				}

				// Center and any unlisted side keep a zero direction and do not slide. Center may
				// scale instead when autoScale is on.
				Vector2 targetDir = Vector2.zero;
				switch (a.side)
				{
				case UIAnchor.Side.Right:
				case UIAnchor.Side.TopRight:
					targetDir = new Vector2(-pixelWidth, 0);
					break;
				case UIAnchor.Side.Left:
				case UIAnchor.Side.TopLeft:
					targetDir = new Vector2(pixelWidth, 0);
					break;
				case UIAnchor.Side.Top:
					targetDir = new Vector2(0, -pixelHeight);
					break;
				case UIAnchor.Side.Bottom:
				case UIAnchor.Side.BottomLeft:
				case UIAnchor.Side.BottomRight:
					targetDir = new Vector2(0, pixelHeight);
					break;
				case UIAnchor.Side.Center:
					if (autoScale)
					{
						if (moveIn)
						{
							Vector3 localScale = a.transform.localScale;
							// The anchor starts at 0.001 of its scale and grows back to the scale
							// it had on entry.
							a.transform.localScale = Vector3.one * 0.001f;
							StartCoroutine(ScaleAnchor(a, localScale, moveInTime, moveIn));
						}
						else
						{
							StartCoroutine(ScaleAnchor(a, Vector3.one * 0.001f, moveOutTime, moveIn));
						}
					}
					break;
				}

				if (!moveIn)
				{
					// Exit moves the offset by the inverse of targetDir. For a Right anchor with
					// distance 600, x grows by 600.
					StartCoroutine(MoveAnchor(a, a.pixelOffset - targetDir, moveOutTime, moveIn));
				}
				else
				{
					Vector2 tempPixelOffset = a.pixelOffset;
					// Entry first jumps the anchor out by the same distance, then tweens it back
					// to the offset it had before.
					a.pixelOffset = tempPixelOffset - targetDir;
					
					if (moveInSet == null)
					{
						moveInSet = new HashSet<GameObject>();
					}

					if (moveInSet != null)
					{
						moveInSet.Add(a.gameObject);
						startMoveIn = true;
					}

					StartCoroutine(MoveAnchor(a, tempPixelOffset, moveInTime, moveIn));
				}
			}
		}
	}

	IEnumerator MoveAnchor(UIAnchor a, Vector2 target, float time, bool isIn)
	{
		Vector2 origPos = a.pixelOffset;
		float timer = 0f;
		bool done = false;
        AnimationCurve curveX, curveY;
        if (isIn) {
            curveX = QuickCurve.GetCurve("MoveInX");
            curveY = QuickCurve.GetCurve("MoveInY");
        }
        else {
            curveX = QuickCurve.GetCurve("MoveOutX");
            curveY = QuickCurve.GetCurve("MoveOutY");
        }
		do
		{
			// A time of zero or less gives factor 1 at once. The do-while still runs one frame,
			// and the clamp ends the tween on the first frame that reaches the full time.
			float timeFactor = Mathf.Clamp01(time > 0 ? timer / time : 1f);

			a.pixelOffset.x = origPos.x + (target.x - origPos.x) * curveX.Evaluate(timeFactor);
			a.pixelOffset.y = origPos.y + (target.y - origPos.y) * curveY.Evaluate(timeFactor);
			a.enabled = true;

			if (timeFactor >= 1f)
				done = true;
			timer += GetDeltaTime();
			yield return null;
		} while (!done);

		// 结束移动后，解除等待.
		if (isIn && moveInSet != null)
		{
			// Removing the anchor releases Update's wait. Exit moves never add to the set, so they
			// do not remove from it.
			moveInSet.Remove(a.gameObject);
		}
	}

	IEnumerator ScaleAnchor(UIAnchor a, Vector3 targetScale, float time, bool isIn)
	{
		Vector3 origScale = a.transform.localScale;
		float timer = 0f;
		bool done = false;
        AnimationCurve curveX, curveY;
        if (isIn) {
            curveX = QuickCurve.GetCurve("ScaleInX");
            curveY = QuickCurve.GetCurve("ScaleInY");
        }
        else {
            curveX = QuickCurve.GetCurve("ScaleOutX");
            curveY = QuickCurve.GetCurve("ScaleOutY");
        }
		do
		{
			float timeFactor = Mathf.Clamp01(time > 0 ? timer / time : 1f);
			Vector3 newLocalScale = a.transform.localScale;

			newLocalScale.x = origScale.x + (targetScale.x - origScale.x) * curveX.Evaluate(timeFactor);
			newLocalScale.y = origScale.y + (targetScale.y - origScale.y) * curveY.Evaluate(timeFactor);
			// Z is not tweened; it jumps straight to the target.
			newLocalScale.z = targetScale.z;
			a.transform.localScale = newLocalScale;

			if (timeFactor >= 1f)
				done = true;
			timer += GetDeltaTime();
			yield return null;
		} while (!done);
	}

	private float GetDeltaTime()
	{
		return TimeManager.adaptedDeltaTime;
	}

	private void PlaySound(bool isIn)
	{
		PlaySoundResult result = new PlaySoundResult();
		if (isIn)
		{
			// A null or empty sound name skips playback.
			if (inSound != null && inSound != string.Empty)
				MasterAudio.PlaySound(inSound);
		}
		else
		{
			if (outSound != null && outSound != string.Empty)
				MasterAudio.PlaySound(outSound);
		}
	}

	bool EventStartRise(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		// Only the object whose name equals paramString replays its entry. The handler returns
		// true in every case.
		if( this.gameObject != null && paramString == this.gameObject.name )
		{
			In();
		}
		return true;
	}
}
