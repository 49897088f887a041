using System;
using UnityEngine;

public abstract class GRole : MonoBehaviour
{
    private string currentAction;
    private float actionElapsed;
    private float actionTime = -1;
    private float faceTo;

    public string CurrentAction
    {
        get { return currentAction; }
    }

    public float FaceTo
    {
        get { return faceTo; }
        set
        {
            faceTo = value;
            onSetFaceTo(value);
        }
    }

    void Start()
    {
        onSpriteStart();
    }

    void Update()
    {
        onSpriteUpdate();
    }

    // a base action loops; any other plays once for its animation time, then onActionEnd
    public void ChangeAction(string actionName, float playSpeed)
    {
        currentAction = actionName;
        actionElapsed = 0;

        if (Array.IndexOf(onGetBaseActions(), actionName) >= 0)
        {
            actionTime = -1;
            onPlayActionLoop(actionName, playSpeed);
        }
        else
        {
            actionTime = getActionAnimationTime(actionName) / Mathf.Max(playSpeed, 0.01f);
            onPlayActionOnce(actionName, playSpeed);
        }

        onActionStart(actionName);
    }

    protected virtual void onSpriteStart()
    {
        if (currentAction == null) ChangeAction(getDefaultAction(), 1);
    }

    protected virtual void onSpriteUpdate()
    {
        if (currentAction == null) return;

        actionElapsed += Time.deltaTime;
        onActionUpdate(currentAction, actionElapsed);

        if (actionTime >= 0 && actionElapsed >= actionTime)
        {
            actionTime = -1;
            onActionEnd(currentAction);
        }
    }

    protected virtual void onActionStart(string actionName)
    {
    }

    protected virtual void onActionUpdate(string actionName, float elapsed)
    {
    }

    protected virtual void onActionEnd(string actionName)
    {
        ChangeAction(getDefaultAction(), 1);
    }

    protected abstract void onSetFaceTo(float faceDirection);
    protected abstract float onGetFaceTo(Vector3 target);
    protected abstract string[] onGetBaseActions();
    protected abstract string getDefaultAction();
    protected abstract void onPlayActionOnce(string actionName, float playSpeed);
    protected abstract void onPlayActionLoop(string actionName, float playSpeed);
    protected abstract float getActionAnimationTime(string actionName);
}
