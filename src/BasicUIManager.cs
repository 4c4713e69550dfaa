using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base (and seriously bare-bones) class from which all UI manager classes
/// should be derived.
/// </summary>
public class BasicUIManager
{
    protected int mTopOfStack;
    protected List<GameObject> mStack;
    protected bool mIsUIActive;

    /// <summary>
    /// Used to manage the construction and destruction of new UI.
    /// </summary>	
    public BasicUIManager()
    {
        mStack = new List<GameObject>();
        mTopOfStack = -1;
    }

    /// <summary>
    /// Destroys the top of the UI stack.
    /// </summary>	
    public void DestroyTOS()
    {
        if (mTopOfStack >= 0)
        {
            // Destroy is deferred to the end of the frame, so the object is unparented now to drop
            // it from its parent's children at once.
            mStack[mTopOfStack].transform.parent = null;
            GameObject.Destroy(mStack[mTopOfStack]);                                    
            mStack.RemoveAt(mTopOfStack);
            mTopOfStack--;
        }
        
        //if we destroyed a top element and are back to something else, reactivate the new top
        if (mTopOfStack >= 0 && !mStack[mTopOfStack].activeSelf)
        {
            mStack[mTopOfStack].SetActive(true);
        }
        
        //if that was the last ui element in the stack then mark the UI as inactive
        if(mTopOfStack == -1)
        {
            mIsUIActive = false;
        }

    }

    /// <summary>
    /// Sets the visibility of the top of stack.
    /// </summary>	
    public void SetVisibilityOfTOS(bool visible)
    {
        if (mTopOfStack >= 0)
        {
            mStack[mTopOfStack].SetActive(visible);
        }

    }

    /// <summary>
    /// Destroys the entire UI
    /// </summary>
    public void DestroyStack()
    {
        for (int i = mTopOfStack; i >= 0; i--)
        {
            mStack[i].transform.parent = null;
            GameObject.Destroy(mStack[i]);
        }
        mStack.Clear();
        mTopOfStack = -1;
        mIsUIActive = false;
    }

    /// <summary>
    /// Checks if the object referenced belongs to the top item this class is managing. Useful for when you're setting 
    /// buttons to be active with an input collider.
    /// </summary>
    public bool IsTopOfStack(GameObject gameObject)
    {
        // With an empty stack, every object counts as top.
        if (mTopOfStack < 0) 
        {
            return true;
        }

        // Matches by name only, so a different object with the same name also counts.
        if (gameObject.name == mStack[mTopOfStack].name)
        {
            return true;
        }

        return false;
    }

    public bool IsActive
    {
        get { return mIsUIActive; }
    }

}
