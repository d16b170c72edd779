/*
 * Slides a UIAnchor between a shown offset, taken from the anchor at Start, and a hidden offset
 * (hideVector), in response to show or hide events. OnEvent, Show and Hide only set the target
 * state, and Update moves blendFactor toward it each frame and lerps the anchor offset. When
 * motion starts, the anchor's UI is locked under a key built from this object's name. When motion
 * stops, it is unlocked and eventOnShelf (hidden) or eventOnShow (shown) is broadcast.
 */
using UnityEngine;
using Telmeno;

public class UIShelf : EventListener {
    public UIAnchor barAnchor;
    public Vector2 hideVector = new Vector2(0, 0);
    
    Vector2 showPos;
    Vector2 hidePos;
    
    public bool hideWhenStart;

    enum BarState {
        SHOW,
        HIDE
    }
    public float blendTime = .3f;
    float blendFactor = 1;


    bool bInit;

    /// <summary>
    /// The bInit guard lets both Start and OnEvent call this, so hideWhenStart is applied once,
    /// before any event's own show or hide.
    /// </summary>
    void Init() {
        if (bInit)
            return;
        if (hideWhenStart) {
            Hide(true);
        }
        bInit = true;
    }
    void Start () {
        Init();
        
        if(barAnchor != null)
        {
            // The anchor's offset at Start counts as the shown position; blendFactor 1 maps here
            // and 0 maps to hidePos.
            showPos = barAnchor.relativeOffset;    
            hidePos = hideVector;
        }
    }

    /// <summary>
    /// Immediate jumps blendFactor to the target, so UpdateState finds no difference and reports no
    /// motion.
    /// </summary>
    void Show(bool bShow = true, bool immediate = false) {
        if (bShow) {
            if(immediate)
                blendFactor = 1;
            SetState(BarState.SHOW);
        }
        else {
            if (immediate)
                blendFactor = 0;
            SetState(BarState.HIDE);
        }
    }
    void Hide(bool immediate = false) {
        Show(false, immediate);

    }

    BarState currState;
    void SetState(BarState nextState) {
        currState = nextState;
    }
    public EventArray eventOnShelf;
    public EventArray eventOnShow;

    bool isMoving = false;
    void UpdateState() {
        float targetBlend = 0;
        switch (currState) {
            case BarState.HIDE:
                targetBlend = 0;
                break;
            case BarState.SHOW:
                targetBlend = 1;
                break;
        }
        // With blendTime 0.3 and a delta of 0.15, blendFactor moves 0.5 per frame, so hiding from
        // 1 reaches 0 on the second frame, clamped there.
        float diff = (targetBlend - blendFactor);
        float del = TimeManager.adaptedDeltaTime;
        bool bMoving = false;
        if (diff != 0) {
            if (diff > 0) {
                blendFactor += del / blendTime;
                if (blendFactor > targetBlend)
                    blendFactor = targetBlend;
            }
            else if (diff < 0) {
                blendFactor -= del / blendTime;
                if (blendFactor < targetBlend)
                    blendFactor = targetBlend;
            }
            if (barAnchor != null) {
                barAnchor.relativeOffset = Vector2.Lerp(hidePos, showPos, blendFactor);
                barAnchor.enabled = true;
                bMoving = true;
            }

        } else if (barAnchor != null) {
            barAnchor.relativeOffset = Vector2.Lerp(hidePos, showPos, blendFactor);
            barAnchor.enabled = true;
        }
        
        // Only a change in motion locks, unlocks or broadcasts; an immediate change made while
        // still reports nothing.
        if (isMoving != bMoving) {
            if (bMoving) {
                UILocker.LockRecursive(barAnchor.gameObject, "UIShelf-"+gameObject.name, bMoving);
            }
            else {
                UILocker.LockRecursive(barAnchor.gameObject, "UIShelf-" + gameObject.name, bMoving);
                if (currState == BarState.HIDE) {
                    eventOnShelf.Broadcast(gameObject, this);
                } else if (currState == BarState.SHOW) {
                    eventOnShow.Broadcast(gameObject, this);
                }
            }
            isMoving = bMoving;
        }

    }
    protected override bool OnEvent(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
        Init();
        // Any other paramString animates over blendTime.
        bool bImmediate = paramString!=null && paramString == "Immediate";
        if (paramBool) {
            Show(true, bImmediate);
        }
        else {
            Hide(bImmediate);
        }
        return true;
    }
    void Update () {
        UpdateState();
    }
}
