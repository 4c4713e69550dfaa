/*
 * Plays the hit feedback effects on the HUD when the player is damaged. HudScreen takes this
 * component from its own object and calls Init with its HudInfo and a null touch handler. Each
 * damage entry point resets _redFrameTime to 0.3 and then plays the UIImageFeedback on one
 * distortion texture: the hostile one for attack data, or the optional one for ECT monster
 * crashes.
 */
using UnityEngine;

public class HudDamageFeedback : HudComponent
{
    public UITexture hostileResponseIndicator;
    public UIAnimationShaderDistortionTexture hostileResponseEffect;
    public UITexture defenseFieldIndicator;
    public UIAnimationShaderDistortionTexture temporaryDamageFeedECTMonster;

    private HudInfo _hudInfo;
    private HudTouch _hudTouch;

    private float _redFrameTime = 0.3f;
    private float _redFrameHealthLForced = 30;
    private float _redFrameHealthRemaining = 0.5f;
    private float _lastHealthPercentage = 1f;

    public void Init(HudInfo hudInfo, HudTouch hudTouch)
    {
        _hudInfo = hudInfo;
        _hudTouch = hudTouch;
    }

    private void Update()
    {
        if(Singleton<MissionManager>.Instance.CurrentMission.isPlayingCutScene) {
            return;
        }
        if(Scene.Player == null) {
            return;
        }
        if(Scene.Player.Covers.Count == 2) {
            if(Scene.Player.CurrentCoverIndex == 1 && Scene.Player.NextCoverIndex == 1) {
                return;
            }
        }
    }

    public bool checkIsCollisionDamageThisTime = false;
    public void OnPlayerDamage(float healthParameter, float healthMax)
    {
    }

    public void OnPlayerDamage(AttackDataInfo attackDataInfo)
    {
        // Both damage paths write back the same 0.3 s start value that the field is declared with.
        _redFrameTime = 0.3f;
        UIImageFeedback uif = hostileResponseEffect.GetComponent<UIImageFeedback>();
        uif.Play();
    }

    /// <summary>
    /// 受到ECT Monster 伤害
    /// </summary>
    public void OnPlayerDamageByCrashECTMonster()
    {
        _redFrameTime = 0.3f;
        // This texture may be unassigned in the scene; the timer is still reset but no effect
        // plays.
        if(temporaryDamageFeedECTMonster!= null)
    	{
        	UIImageFeedback uif  = temporaryDamageFeedECTMonster.GetComponent<UIImageFeedback>();
        	uif.Play();
    	}
    }
    
    private void Awake()
    {
    }
}
