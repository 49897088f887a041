/*
 * Keeps a stack of levels that is run by one hidden driver object: Next pushes a level over the
 * current one, Replace swaps out the top, and Back pops the top to reveal the level beneath. Each
 * change fires the enter and leave hooks at once and sets the driver to STATE_START. On the
 * driver's next Update the top level gets onLevelStart once, then onLevelUpdate every frame. Only
 * the driver instance, created lazily by driver(), runs Update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GLevel : MonoBehaviour
{
    private const int STATE_START = 0;
    private const int STATE_UPDATE = 1;

    private static GLevel _driver;
    private static GLevel _empty;

    /// <summary>
    /// The top is the current level; lower entries are paused levels that have already received
    /// onLevelEnd.
    /// </summary>
    private Stack stack = new Stack();

    /// <summary>
    /// Set on a level's first push so onLevelInitialize runs once per instance, even if the level
    /// is pushed again after being removed.
    /// </summary>
    private bool initFlag;
    private bool driverFlag;
    /// <summary>
    /// Starts in STATE_UPDATE, so nothing runs until the first transition asks for a start.
    /// </summary>
    private int levelState = STATE_UPDATE;

    public static void Next(GLevel level)
    {
        if (level == null)
        {
            return;
        }

        // The covered level only gets onLevelEnd; it stays on the stack for Back to return to.
        if (driver().stack.Count > 0)
        {
            GLevel lastLevel = (GLevel)driver().stack.Peek();
            lastLevel.onLevelEnd();
        }

        driver().stack.Push(level);
        if (level.initFlag == false)
        {
            level.initFlag = true;
            level.onLevelInitialize();
        }
        level.onLevelAdded();

        driver().levelState = STATE_START;
    }

    public static void Replace(GLevel level)
    {
        if (level == null)
        {
            return;
        }

        if (driver().stack.Count > 0)
        {
            GLevel lastLevel = (GLevel)driver().stack.Pop();
            lastLevel.onLevelEnd();
            lastLevel.onLevelRemoved();
        }

        driver().stack.Push(level);
        if (level.initFlag == false)
        {
            level.initFlag = true;
            level.onLevelInitialize();
        }
        level.onLevelAdded();

        driver().levelState = STATE_START;
    }

    public static void Back()
    {
        if (driver().stack.Count > 0)
        {
            GLevel currentLevel = (GLevel)driver().stack.Pop();
            currentLevel.onLevelEnd();
            currentLevel.onLevelRemoved();

            // The level now exposed gets onLevelBack with the popped one, and the state reset
            // means it also gets onLevelStart again on the next frame.
            if (driver().stack.Count > 0)
            {
                GLevel lastLevel = currentLevel;
                currentLevel = (GLevel)driver().stack.Peek();
                currentLevel.onLevelBack(lastLevel);
            }

            driver().levelState = STATE_START;
        }
    }

    public static GLevel Current()
    {
        if (driver().stack.Count > 0)
        {
            return (GLevel)driver().stack.Peek();
        }
        return null;
    }

    /// <summary>
    /// Lazily created base GLevel on its own object; all of its hooks are empty.
    /// </summary>
    public static GLevel Empty()
    {
        if (_empty == null)
        {
            GameObject go = new GameObject("EmptyLevel");
            _empty = go.AddComponent<GLevel>();
        }
        return _empty;
    }

    protected virtual void onLevelInitialize()
    { }

    protected virtual void onLevelAdded()
    { }

    protected virtual void onLevelStart()
    { }

    protected virtual void onLevelUpdate()
    { }

    protected virtual void onLevelEnd()
    { }

    protected virtual void onLevelRemoved()
    { }

    protected virtual void onLevelBack(GLevel from)
    { }

    private static GLevel driver()
    {
        if (_driver == null)
        {
            GameObject go = new GameObject("GameLevelDriver");
            _driver = go.AddComponent<GLevel>();
            _driver.driverFlag = true;

            if (_driver == null)
            {
                Debug.Log("_driver == null");
            }
        }

        return _driver;
    }

    private void Update()
    {
        // Every level is a MonoBehaviour, so this keeps non-driver instances from running the
        // stack.
        if (driverFlag == false)
        {
            return;
        }

        if (stack.Count > 0)
        {
            GLevel currentLevel = (GLevel)stack.Peek();
            switch (levelState)
            {
                case STATE_START:
                    currentLevel.onLevelStart();
                    levelState = STATE_UPDATE;
                    break;
                case STATE_UPDATE:
                    currentLevel.onLevelUpdate();
                    break;
            }
        }
    }
}
