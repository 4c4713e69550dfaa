/*
 * Fades out a broken body part in two timed phases. Each time the object is enabled, the timer
 * resets and every skinned mesh gets the EnemyEndoLow material. After "hide_breakables" seconds
 * those materials switch to a dissolve shader, and after a further "dissolve_time" seconds the
 * object deactivates itself. ElapsedTime exposes the timer that BreakableObjectPool sorts by.
 */
using UnityEngine;


public class BreakableObjectTime : MonoBehaviour {
  private float mTime = 0;

  private float mTargetTime1 = 0;
  private float mTargetTime2 = 0;
  
  private bool mDissolveStarted = false;
  
  void Start () {
    mDissolveStarted = false;
    mTargetTime1 = Main.Instance.Settings.GetFloat("hide_breakables" ).Value;
    mTargetTime2 = Main.Instance.Settings.GetFloat("dissolve_time" ).Value;
  }

  void OnEnable() {
    mTime = 0;
    mDissolveStarted = false;
    

    SkinnedMeshRenderer[] smrList = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();

    foreach( SkinnedMeshRenderer smr in smrList ) {
      smr.material = Scene.inst.TryGetCharacterMaterial( "EnemyEndoLow" );
    }
  }
  
  // Update is called once per frame
  void LateUpdate () {
    mTime += Time.deltaTime;

    // mTime restarts at 0 here so it then measures the dissolve phase. For example, with 3 and 2
    // the dissolve begins about 3 s after enable and the object deactivates about 5 s after
    // enable.
    if(mTime > mTargetTime1 && mDissolveStarted==false) {
      SkinnedMeshRenderer[] smrList = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();

      foreach( SkinnedMeshRenderer smr in smrList ) {
        smr.material.shader = Main.Instance.Visual.characterDissolveShader;
        smr.material.SetTexture("_Noise", Main.Instance.Visual.noiseTexture);
        smr.material.SetFloat("_Time0", Time.timeSinceLevelLoad);
        smr.material.SetFloat("_Time1", Time.timeSinceLevelLoad + mTargetTime2);
        smr.material.SetColor("_BorderColor", new Color(0.25f, 0.25f, 0.75f, 0 ));
      }
      
      mDissolveStarted = true;
      mTime = 0;
    }

    if(mDissolveStarted==true && mTime > mTargetTime2) {
      gameObject.SetActive( false );
    }
  }

  public float ElapsedTime 
  {
    get { return mTime; }
  }
}
