/*
 * Runs one node of an event tree built from HdEventData. Each node waits for its condition, runs
 * its action, then updates its children until all are finished, and then either finishes or, when
 * the data asks for Repeat, resets itself and its whole subtree to Idle. The caller builds the
 * tree once with CreateHierarchy and then calls Update every frame on the root; parents drive
 * their children only through UpdateChildren. Condition and action objects come from the data's
 * CreateRunTimeEntity and are Destroyed as soon as each completes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;
using Debug=UnityEngine.Debug;

public class HdEvent : BasicTree<HdEvent>
{
    public HdEvent()
    {
        mState = State.Idle;
    }

    public void CreateHierarchy( HdEventData data )
    {
        mState = State.Idle;

        mEventData = data;
        if ( data.GameConditonData != null )
        {
            mCondition = data.GameConditonData.CreateRunTimeEntity();
        }

        if ( data.GameActionData != null )
        {
            mAction = data.GameActionData.CreateRunTimeEntity();
        }

        // Builds one runtime child per data child, in sibling order, and recurses, so the runtime
        // tree has the same shape as the data tree.
        for ( HdEventData child = data.FirstChild; child != null; child = child.NextSibling )
        {
            HdEvent gameEvent = new HdEvent();
            PushBack( gameEvent );

            gameEvent.CreateHierarchy( child );
        }
    }

    public void Update( float deltaTime )
    {
        // The loop repeats only after a transition sets immediateUpdate, so an active event with
        // no condition and a plain action can pass Idle, RunningCondition and RunningAction in one
        // call; waiting on a condition, an action or children ends it for this frame.
        bool immediateUpdate = false;
        do
        {
            immediateUpdate = false;

            switch ( mState )
            {
            case State.Idle:
                {
                    // An inactive event skips its condition, action and children and goes straight
                    // to Finished.
                    if ( mEventData.IsActive == true )
                    {
                        StartCondition();
                        immediateUpdate = true;
                    }
                    else
                    {
                        SetState( State.Finished );
                    }
                }
                break;

            case State.RunningCondition:
                {
                    // mCondition is non-null here, because StartCondition moves straight on to
                    // StartAction when there is none.
                    mCondition.Update( deltaTime );
                    if ( mCondition.IsMet() )
                    {
                        mCondition.Destroy();
                        StartAction();

                        immediateUpdate = true;
                    }
                }
                break;

            case State.RunningAction:
                {
                    if ( mAction.Update( deltaTime ) == true )
                    {
                        mAction.Destroy();
                        WaitForChildren();

                        immediateUpdate = true;
                    }
                }
                break;

            case State.WaitingForChildren:
                {
                    // Returns true only when every child was already finished before this call, so
                    // a parent stops one call after its last child finishes; a node with no
                    // children stops in the same call. immediateUpdate stays false, so a repeating
                    // event restarts from Idle on the next Update.
                    if ( UpdateChildren( deltaTime ) )
                    {
                        Stop();
                    }
                }
                break;

            case State.Finished:
                {
                }
                break;
            }
        } while ( immediateUpdate );
    }

    public bool IsFinished()
    {
        return ( mState == State.Finished );
    }

    /// <summary>
    /// True once this event's own action is done or skipped, even while its children are still
    /// running.
    /// </summary>
    public bool IsEventExecuted()
    {
        return ( mState == State.Finished || mState == State.WaitingForChildren );
    }

    public string GetDebugDescription()
    {
        string eventDescription = string.Empty;
        if ( mEventData != null )
        {
            eventDescription = mEventData.DebugDescription;
        }

        string actionName = "<none>";
        if ( mAction != null )
        {
            actionName = mAction.ToString();
        }

        return String.Format( "{0}.{1}", actionName, eventDescription );
    }

    #region Event
    public HdEventData GameEventData
    {
        get { return mEventData; }
    }
    #endregion

    #region Condition
    public HdEventCondition GameCondition
    {
        get { return mCondition; }
    }
    #endregion

    #region Action
    public HdEventAction GameAction
    {
        get { return mAction; }
    }
    #endregion

    #region States
    private void StartCondition()
    {
        SetState( State.RunningCondition );

        if ( mCondition != null )
        {
            mCondition.Start();
        }
        else
        {
            StartAction();
        }
    }

    private void StartAction()
    {
        SetState( State.RunningAction );

        // The short-circuit keeps CanIgnoreOnRestart, which reads mAction.Data, from running with
        // a null action; a null or ignored action goes straight to waiting on children in the same
        // Update call.
        if ( mAction != null && CanIgnoreOnRestart() == false )
        {
            mAction.Start();
        }
        else
        {
            WaitForChildren();
        }
    }

    private void WaitForChildren()
    {
        SetState( State.WaitingForChildren );
    }

    private void Stop()
    {
        // Repeat resets the whole subtree, since UpdateChildren would otherwise skip finished
        // children forever.
        if ( mEventData.Repeat == true )
        {
            SetStateRecursive( State.Idle );
        }
        else
        {
            SetState( State.Finished );
        }
    }

    private void SetState( State state )
    {
        mState = state;
    }

    private void SetStateRecursive( State state )
    {
        SetState( state );

        for ( HdEvent child = FirstChild; child != null; child = child.NextSibling )
        {
            child.SetStateRecursive( state );
        }
    }

    private bool UpdateChildren( float deltaTime )
    {
        bool allFinished = true;
        for ( HdEvent child = FirstChild; child != null; child = child.NextSibling )
        {
            if ( child.IsFinished() == false )
            {
                child.Update( deltaTime );
                allFinished = false;
            }
        }

        return allFinished;
    }
    #endregion

    private enum State
    {
        Idle,
        RunningCondition,
        RunningAction,
        WaitingForChildren,
        Finished
    }

    /// <summary>
    /// True when the current mission is a restart and this action's type is in mRestartIgnoreList,
    /// so StartAction skips that action's Start.
    /// </summary>
    private bool CanIgnoreOnRestart()
    {


       // Do not restart exisitng bots and npcs unless the gameplay indicate so
       if ( Singleton<MissionManager>.Instance.CurrentMission.IsRestarted && mRestartIgnoreList.Contains( mAction.Data.Type ) )
       {
          return true;
       }

       return false;
    }

    private HdEventData mEventData;

    private HdEventCondition mCondition;
    private HdEventAction mAction;

    private State mState;

    /// <summary>
    /// Compared exactly and case-sensitively against mAction.Data.Type.
    /// </summary>
    private List<string> mRestartIgnoreList = new List<string>{ "InitBotPool", "InitNPCPool" };

}
