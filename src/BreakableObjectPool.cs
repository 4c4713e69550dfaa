/*
 * Keeps a capped set of clones of one template object and hands them out at a requested position
 * and rotation. Instantiate clones the template while the list is below the cap. Once the cap is
 * reached, it reuses a clone that is inactive. If every clone is active, it recycles the one whose
 * BreakableObjectTime reports the largest elapsed time. Destroy only deactivates the clones so
 * later calls can reuse them, while Reset destroys them and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

    public class BreakableObjectPool 
    {
            public enum eBreakbaleObjects { Head = 0, Arm_Left, Arm_Right, Leg_Left, Leg_Right, Upper_body, Count };

            GameObject mRootObject;
            List<LODObject> mInstances;
            int mMaxInstances;

            public BreakableObjectPool(int maxInstance, GameObject rootObject) 
            {
                mMaxInstances = maxInstance;
                mInstances = new List<LODObject>();
                mRootObject = rootObject;
                // Unity clones copy the active state, so deactivating the template makes every
                // clone start inactive and leaves activation to the caller.
                mRootObject.SetActive(false);
            }

            /// <summary>
            /// A negative addition lowers the cap. Existing clones are kept, and Instantiate stops
            /// creating new ones until the count is below the new cap.
            /// </summary>
            public void UpdateMaxInstance(int addition) 
            {
                mMaxInstances += addition;
            }

            public delegate void OnObjectReset(GameObject go);

            public GameObject Instantiate( EnemyData enemyData, Vector3 position, Quaternion quaternion)
            {
                if(mInstances.Count < mMaxInstances) 
                {           
                    // create new instance
                    GameObject characterPoolInstance = Create(position, quaternion);
                    // Clones are always tagged Low here, since this pool has no other detail
                    // levels. The LODObject constructor also makes the clone's rigidbodies
                    // kinematic.
                    mInstances.Add(new LODObject(PoolObject.eLOD.Low, characterPoolInstance));
                    
                    return characterPoolInstance;
                }
                               
                // reuse inactive ones
                for(int i = 0 ; i < mInstances.Count ; i++)
                {
                    // The first inactive clone in list order wins. Its rigidbodies are made
                    // kinematic again before it is returned.
                    if (mInstances[i].lodObject.activeSelf == false)
                    {
                        mInstances[i].lodObject.transform.position = position;
                        mInstances[i].lodObject.transform.rotation = quaternion;
                        mInstances[i].ResetRagDoll();
                        return mInstances[i].lodObject;
                    }
                }
                
                // sort according to elapsed time and get the largest value
                mInstances.Sort(delegate (LODObject x, LODObject y)
                {
                    BreakableObjectTime xTime = x.lodObject.GetComponentInChildren<BreakableObjectTime>();
                    BreakableObjectTime yTime = y.lodObject.GetComponentInChildren<BreakableObjectTime>();
                    return xTime.ElapsedTime.CompareTo(yTime.ElapsedTime);
                });

                // enemyData is used only to name the pool in this assertion message.
                HdDebug.Assert(mInstances.Count > 0, string.Format("No instances for {0}", enemyData.name));
                LODObject oldest = mInstances[mInstances.Count-1];
                oldest.lodObject.transform.position = position;
                oldest.lodObject.transform.rotation = quaternion;
                oldest.ResetRagDoll();
                // Deactivated so that the caller's activation restarts its timer and material.
                oldest.lodObject.SetActive(false);
                return oldest.lodObject;
            }

            /// <summary>
            /// Clones stay in the list after this, so Instantiate can reuse them without cloning
            /// again.
            /// </summary>
            public void Destroy()
            {
                for( int i = 0 ; i < mInstances.Count ; i++ )
                {
                    mInstances[i].lodObject.SetActive(false);
                }
            }

            public void Reset()
            {
                while( mInstances.Count > 0 )
                {
                    // Object.Destroy takes effect at the end of the frame, so detaching first
                    // removes the clone from its parent's hierarchy right away.
                    mInstances[0].lodObject.transform.parent = null;
                    GameObject.Destroy(mInstances[0].lodObject);
                    mInstances.RemoveAt(0);
                }

                mInstances.Clear();
            }

            /// <summary>
            /// The new clone is not added to mInstances here; Instantiate does that.
            /// </summary>
            private GameObject Create(Vector3 position, Quaternion quaternion) 
            {
                GameObject characterPoolInstance = GameObject.Instantiate( mRootObject ) as GameObject;
                characterPoolInstance.transform.position = position;
                characterPoolInstance.transform.rotation = quaternion;
                
                return characterPoolInstance;
            }
    }
