/*
 * Last tutorial step, and the only one here that calls Finish. Awake allows shooting. Update waits
 * until the player is still and covered in, then once enables the weapon switch collider, shows
 * the secondary fire button and plays every UIAnimationAlpha and UIAnimationScaleAbsolute under
 * it. The animations stop when the player leaves cover or switches weapons. When no enemies
 * remain, the step stops them, hides the tips and calls Finish.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_Part6_SpawnSecondayButton : TutorialScript
{
	private bool _tipShown;

	/// <summary>
	/// Both arrays are filled only when the tip setup runs and stay null until then, which the null
	/// checks below allow for.
	/// </summary>
	private UIAnimationAlpha[] mUIAlphaComp; //sfarfallamento del tutorial relativo a EMP
	private UIAnimationScaleAbsolute[] mUIScaleComp;
	
	//##################################################
	//##################################################

	private void Awake()
	{
		Tutorial.playerCanShoot = true;
		_tipShown = false;
	}

	//##################################################
	//##################################################

    private void Update()
    {
    	if (_tipShown == false)
    	{
    		if (Scene.Player.IsMoving() == false && Scene.Player.IsCoveredIn())
    		{
    			_tipShown = true;

    			Main.Instance.Nui.hud.WeaponSwitchNextButton.collider.enabled = true;
		        Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(true);

				// sfarfallamento dell'EMP
				this.mUIAlphaComp = Main.Instance.Nui.hud.SecondaryFireButton.gameObject.GetComponentsInChildren<UIAnimationAlpha>();
				this.mUIScaleComp = Main.Instance.Nui.hud.SecondaryFireButton.gameObject.GetComponentsInChildren<UIAnimationScaleAbsolute>();

				GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.TapEMP);

				{
					if (this.mUIAlphaComp != null)
					{
						foreach (UIAnimationAlpha mUIAlphaComp2 in this.mUIAlphaComp)
						{
							mUIAlphaComp2.Play();
						}
					}
					if (this.mUIScaleComp != null)
					{
						foreach (UIAnimationScaleAbsolute mUIScaleComp2 in this.mUIScaleComp)
						{
							mUIScaleComp2.Play();
						}
					} 
				}
    		}
    	}
    	else
    	{ //-v3120
    		// Stopping here leaves _tipShown true, so the animations are not played again when the
    		// player covers back in.
    		if (Scene.Player.IsCoveredOut() || Scene.Player.IsCoveringOut() || Scene.Player.IsSwitchingWeapons())
    		{ // QUESTA COSA SCOMPARE ANCHE QUANDO STAI CAMBIANDO ARMA, PERCHÉ NON STAI GUARDANDO PIÙ IL NEMICO
       			HideTips();
				Main.Instance.Tutorial.tip.Hide();

				{ //sfarfallamento del tutorial dell'EMP
					if (this.mUIAlphaComp != null)
					{
						foreach (UIAnimationAlpha mUIAlphaComp2 in this.mUIAlphaComp)
						{
							mUIAlphaComp2.Stop();
						}
					}
					if (this.mUIScaleComp != null)
					{
						foreach (UIAnimationScaleAbsolute mUIScaleComp2 in this.mUIScaleComp)
						{
							mUIScaleComp2.Stop();
						}
					} 
				}
    		}

			// No enemies left ends the tutorial whatever the cover state, stopping the animations
			// again in case they are still playing.
			if (Scene.Enemies.Count == 0)
			{
				HideTips();

				{ //sfarfallamento del tutorial dell'EMP
					if (this.mUIAlphaComp != null)
					{
						foreach (UIAnimationAlpha mUIAlphaComp2 in this.mUIAlphaComp)
						{
							mUIAlphaComp2.Stop();
						}
					}

					if (this.mUIScaleComp != null)
					{
						foreach (UIAnimationScaleAbsolute mUIScaleComp2 in this.mUIScaleComp)
						{
							mUIScaleComp2.Stop();
						}
					}
				}

				Main.Instance.Tutorial.tip.Hide();
				Finish();
			}
    	}
    }
}
