/*
 * UIBase screen whose object is kept across scene loads once init runs.
 */
using System;
using UnityEngine;

public class LoadingUI : UIBase
{
    public LoadingUI()
    {
    }

    public override void init()
    {
        UnityEngine.Object.DontDestroyOnLoad(this.UIGameObject);
    }

    public override void showUI()
    {
        base.showUI();
    }
}
