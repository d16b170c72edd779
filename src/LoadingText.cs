/*
 * Animates a UILabel by appending a growing prefix of extendString to the label's starting text,
 * one character more each time stepTime passes, then wrapping back to none. Start disables the
 * component when there is no label or extendString is empty.
 */
using UnityEngine;

public class LoadingText : MonoBehaviour {
    private string origString;
    private UILabel label;
    private int counter = 0;

    public string extendString = "...";
    public float stepTime = 0.2f;
    private float timer = 0;
    // Use this for initialization
    void Start () {
        label = GetComponent<UILabel>();
        if (label != null)
        {
            origString = label.text;
            if (extendString.Length >0)
            {
                enabled = true;
            }
            else
            {
                enabled = false;
            }
        }
        else
        {
            enabled = false;
        }

    }

    // Update is called once per frame
    void Update () {
        if (timer > stepTime)
        {
            
            if (label!=null)
            {
                string extendPrefix = extendString;
                if (counter == 0)
                {
                    extendPrefix = string.Empty;
                }
                else
                {
                    // counter is between 1 and extendString.Length here, so Substring stays in
                    // range.
                    extendPrefix = extendPrefix.Substring(0,counter);
                }
                label.text = origString + extendPrefix;
            }

            timer = 0;
            counter++;
            // With "..." counter cycles 0, 1, 2, 3, 0, so the label shows no dots, then one, two
            // and three.
            counter %= extendString.Length + 1;
        }
        timer += TimeManager.adaptedDeltaTime;
    }
}
