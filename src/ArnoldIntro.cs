using System;
using UnityEngine;

/// <summary>
/// Stage-3 intro script. When a spider tank has been jumping for over a second and an aerial
/// hunter-killer exists, a rocket homes onto the aerial target. The spider also grows to full size.
/// </summary>
public class ArnoldIntro : MonoBehaviour
{
    private bool mShotRocket = false;
    public GameObject m_rocketStartPosition;
    public float m_rocketVelocity = 10;
    public float m_distanceToHit = 5;

    private GameObject mRocket = null;
    private HunterKillerAerial mTarget = null;
    private SpiderTank mSpider = null;
    public GameObject m_spiderSpawn;
    
    private BundleHandle mArnoldAnimBundle;
    private GameObject mArnoldControllerResource;
    private bool mControllerChanged;
    private float mSpiderScalar;
    
    public static bool PopopEventDone;
    public static bool AppearEventDone;
    
    private void Awake()
    {
        // Statics outlive the scene, so they are reset whenever this object wakes.
        PopopEventDone = false;
        AppearEventDone = false;
    }
    
    // Use this for initialization
    void Start()
    {
        mArnoldAnimBundle = new BundleHandle("ArnoldBundle");
        string controllerPath = "BundleData/Animations/Controllers/PlayerArnoldController/GenericArnoldController.prefab";
        BundleManager.Instance.LoadAssetAsync(controllerPath, OnAnimControllerLoaded, mArnoldAnimBundle, BundleJob.AssetType.Character);
    }
    
    /// <summary>
    /// Async load callback; Update polls for this resource before swapping the controller.
    /// </summary>
    private void OnAnimControllerLoaded(UnityEngine.Object asset, string filePath)
    {
        HdDebug.Assert(asset != null, string.Format("Cannot load object {0}", filePath));
        mArnoldControllerResource = asset as GameObject;
    }

    // Update is called once per frame
    void Update()
    {
        if (Scene.Exists() && Scene.Player != null)
        {
            float deltaTime = Time.deltaTime;
            ProcessUpdate(deltaTime);

            if (mRocket != null && mTarget != null)
                UpdateRocket(deltaTime);

            // Retried every frame until the resource has loaded; the flag then stops further
            // swaps. The loop does not break, so every "Squad_Arnold" friend gets a controller in
            // that frame.
            if (!mControllerChanged && mArnoldControllerResource != null)
            {
                foreach (Character chara in Scene.Friends) 
                {
                    if (chara.data.id == "Squad_Arnold")
                    {
						// A temporary instance is made only to read its Animator's controller,
						// then destroyed.
						GameObject newControllerObj = Instantiate(mArnoldControllerResource) as GameObject;
						chara.ChangeAnimController(newControllerObj.GetComponent<Animator>().runtimeAnimatorController);
						Destroy(newControllerObj);
						mControllerChanged = true;
                    }
                }
            }
        }
    }

    private void ProcessUpdate(float deltaTime)
    {
        if (Input.GetKeyDown(KeyCode.T))
            Debug.Log(MissionManager.Instance.CurrentMission.CurrentStage);

        if (MissionManager.Instance.CurrentMission.CurrentStage == 3)
        {
            // Scans every frame until the rocket fires.
            if (!mShotRocket)
            {
                bool spawnSpiderNow = false;
                foreach (Character chara in Scene.CharsAll)
                {
                    if (chara is SpiderTank)
                    {
                        SpiderTank spider = chara as SpiderTank;
                        if (spider.IsJumping()
                            && spider.GetCurrentStateTime() > 1.0f)
                        {
                            spawnSpiderNow = true;
                            mSpider = spider;
                        }
                    }

                    if (chara is HunterKillerAerial)
                    {
                        // The last aerial target found wins, and its 1.2 scale is reapplied each
                        // frame.
                        mTarget = chara as HunterKillerAerial;
                        mTarget.transform.localScale = Vector3.one * 1.2f;
                    }
                }

                if (spawnSpiderNow && mTarget != null)
                {
                    ShootRocketToHKAerial();
                    mShotRocket = true;
                }

                if (mTarget != null && mTarget.gameObject.activeSelf && mTarget.IsAlive() == true)
                {
                    // Keeps the spider spawn point 4 units below the target while the target is
                    // active and alive.
                    m_spiderSpawn.transform.position = mTarget.transform.position + Vector3.up * -4.0f;
                }   
            }
            // Once a jumping spider is picked, its growth continues after the rocket has fired.
            // Lerp clamps, so the scale stays at 1.
            if (mSpider != null)
            {
                mSpiderScalar += deltaTime * 5; // 0.2 seconds to full growth
                mSpider.transform.localScale = Vector3.one * Mathf.Lerp(0.6f, 1, mSpiderScalar);
            }
        }
    }

    private void ShootRocketToHKAerial()
    {
        mRocket = Instantiate(Resources.Load("WeaponProjectiles/Microjet")) as GameObject;
        mRocket.transform.position = m_rocketStartPosition.transform.position;
    }

    /// <summary>
    /// Hit test runs before moving, so a rocket within m_distanceToHit explodes the target instead
    /// of stepping.
    /// </summary>
    private void UpdateRocket(float deltaTime)
    {
        Vector3 dirLeft = mTarget.transform.position - mRocket.transform.position;
        float distance = dirLeft.magnitude;
        Debug.Log(distance);
        if (dirLeft.magnitude < m_distanceToHit)
        {
            Destroy(mRocket);
            mTarget.BlastAndExplode();
            return;
        }

        dirLeft.Normalize();
        mRocket.transform.forward = dirLeft;
        // Step length is velocity times delta, e.g. 10 * 0.016 = 0.16 units per frame.
        mRocket.transform.position = mRocket.transform.position + dirLeft * m_rocketVelocity * deltaTime;
    }

    void OnDestroy()
    {
        if (mArnoldAnimBundle != null)
        {
            mArnoldAnimBundle.Release();
        }
    }
}
