/*
 * Presents the home-screen character model: it fades in a pulsing glow, scales each lamp flare by
 * the home camera's viewing angle, and dresses the model with the equipped weapon. Awake caches
 * the animator and both shader helpers. It subscribes GiveWeapon to weapon-equip events only when
 * Main exists and the full model is enabled, and OnDestroy unsubscribes under the same test.
 * GiveWeapon moves the weapon's parts onto the hand bones, adds glow materials for glow-masked
 * weapons and sets the animator's "state" integer, which OnEnable reapplies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class HomeRobocop : MonoBehaviour
{
	private Animator _animator;
	private HomeRobocopCamera _homeCamera;
	
	private ShaderHelperShopScreen _shaderHelperShopScreen;
	private ShaderHelperAlphaAdditive _shaderHelperAlphaAdditive;
	
	public Renderer[] renderersToSetMaterial;
	
	/// <summary>
	/// Glow materials made by GiveWeapon for the current weapon; the list is emptied before each
	/// new weapon is built.
	/// </summary>
	private List<Material> _glowMaterials = new List<Material>();
	private float _glowTime = 0.0f;
	
	public LensFlare[] lampGlows;
	/// <summary>
	/// Peak brightness per lamp flare, matched by index; Update leaves every lamp alone unless both
	/// arrays have the same length.
	/// </summary>
	public float[] lampGlowsMaxBrightness;
	
	public Transform GetHead()
	{
		return _animator.GetBoneTransform(UnityEngine.HumanBodyBones.Head);
	}

	public Transform GetSpine()
	{
		return _animator.GetBoneTransform(UnityEngine.HumanBodyBones.Spine);
	}

	/// <summary>
	/// The hand getters return the index finger's proximal bone, under which GiveWeapon searches
	/// for the "weapon1" (right) and "weapon2" (left) mount points.
	/// </summary>
	public Transform GetLeftHand()
	{
		return _animator.GetBoneTransform(UnityEngine.HumanBodyBones.LeftIndexProximal);
	}
	
	public Transform GetRightHand()
	{
		return _animator.GetBoneTransform(UnityEngine.HumanBodyBones.RightIndexProximal);
	}
	
	void Awake()
	{
		_animator = GetComponent<Animator>();
		_shaderHelperAlphaAdditive = GetComponent<ShaderHelperAlphaAdditive>();
		_shaderHelperShopScreen = GetComponent<ShaderHelperShopScreen>();
		
		if (Main.Exists && HomeRobocopView.enabledFullRobocop)
		{
			Main.Instance.PlayerInfo.weapons.onWeaponEquipped += GiveWeapon;
		}
	}
	
	/// <summary>
	/// Animator pose for the held weapon: 0 for none or an unlisted operation type, 1 for
	/// two-handed, 2 for one-handed or dual-wield.
	/// </summary>
	private int _state = 0;
	
	void Update()
	{		
		// Calculate protruding lamp brightness using camera facing angle
		if (lampGlows != null && lampGlows.Length > 0 && lampGlowsMaxBrightness.Length == lampGlows.Length)
		{
			if (!_homeCamera)
			{
				_homeCamera = FindObjectOfType(typeof(HomeRobocopCamera)) as HomeRobocopCamera;
			}
		
			if (_homeCamera)
			{
				for (int i = 0; i < lampGlows.Length; i++)
				{
					if (lampGlows[i] != null)
					{
						// Squaring the dot product lights the flare fully when the lamp's up axis
						// points along or against the camera's view and darkens it when side-on; a
						// dot of 0.5 gives a quarter of the peak.
						float calc = Vector3.Dot(lampGlows[i].transform.up, _homeCamera.transform.forward);
						lampGlows[i].brightness = calc * calc * lampGlowsMaxBrightness[i];
					}
				}
			}
		}
		
		// Glow effect
		_glowTime += Time.deltaTime;
		
		// Alpha ramps from 0 at one second to 1 at two seconds, and the glow pulses between 0 and
		// 1 scaled by that ramp; at _glowTime = 2 it is 0.5 × (1 + sin(cos 2 + 4)) ≈ 0.29.
		_shaderHelperAlphaAdditive.glowIntensity = 0.5f * (1.0f + Mathf.Sin(Mathf.Cos(_glowTime) + 2.0f * _glowTime)) * Mathf.Clamp01(_glowTime - 1.0f);
		_shaderHelperAlphaAdditive.alphaIntensity = Mathf.Clamp01(_glowTime - 1.0f);
	}
	
	void OnDestroy()
	{
		if (Main.Exists && HomeRobocopView.enabledFullRobocop)
		{
			Main.Instance.PlayerInfo.weapons.onWeaponEquipped -= GiveWeapon;
		}
	}
	
	public void SetState(int state)
	{
		_animator.SetInteger("state", state);
	}
	
	public void GiveWeapon(string weapon)
	{
		if (!Main.Instance.Data.weapons.ContainsKey(weapon))
		{
			return;
		}
		
		WeaponData newWeaponData = Main.Instance.Data.weapons[weapon];
		
		// Builds a fresh additive material for one renderer, starting at zero glow and alpha, and
		// registers it with the visual system and _glowMaterials; id picks the glow mask, 0 for
		// the right part and 1 for the left.
		Action<int, MeshRenderer, WeaponData> SetMaterialData = delegate(int id, MeshRenderer r, WeaponData d)
		{
			Material mat = new Material(Resources.Load("Shaders/CKZ2-Alpha-Additive") as Shader);

			Texture2D glowMask = d.GetModelTextureGlowMask(id);
			if (glowMask)
			{
				mat.mainTexture = glowMask;
			}
			
			// The glow colour must be four comma-separated numbers read with the invariant
			// culture, e.g. "1,0.5,0,1" for opaque orange. The shop screen's light takes the same
			// colour, so with several renderers the last one wins.
			string[] mselected = Util.Split (d.modelGlowColor, new string[] { ","});
			if (mselected.Length == 4)
			{
				Color matSelectedColor = new Color((float)Convert.ToDouble(mselected[0], CultureInfo.InvariantCulture), (float)Convert.ToDouble(mselected[1], CultureInfo.InvariantCulture), (float)Convert.ToDouble(mselected[2], CultureInfo.InvariantCulture), (float)Convert.ToDouble(mselected[3], CultureInfo.InvariantCulture));
				mat.SetColor("_Color", matSelectedColor);
				_shaderHelperShopScreen.light02.light.color = matSelectedColor;
			}
			else
			{
				Debug.LogWarning("Wrong color defined (" + d.modelGlowColor + ") for weapon " + d.modelPath);
			}
			
			mat.SetFloat("_GlowIntensity", 0.0f);
			mat.SetFloat("_AlphaIntensity", 0.0f);
			
			Main.Instance.Visual.AddMaterial(r, mat);
			_glowMaterials.Add(mat);
		};
		
		Clear();
		
		// Clear weapon state
		_state = 0;
		if (newWeaponData != null)
		{
		switch(newWeaponData.operation)
			{
			case WeaponData.OperationType.TwoHanded:
				_state = 1;
				break;
			case WeaponData.OperationType.OneHanded:
  			case WeaponData.OperationType.DualWield:
				_state = 2;
				break;
			}
			
			// The loaded model only carries the parts: its "weapon1" and "weapon2" children move
			// onto the hands and the rest is destroyed at the end.
			GameObject go = Util.CreateGameObjectFromResourcesOrBundles("Assets/Weapons/Models/Bundles", newWeaponData.modelPath);
		
			if (go == null)
			{
				return;
			}
			
			foreach (MeshRenderer r in go.GetComponentsInChildren<MeshRenderer>(true))
			{
				r.useLightProbes = true;
			}

			Transform wepOne = Util.FindTransform(go.transform, "weapon1");
			Transform wepTwo = Util.FindTransform(go.transform, "weapon2");
			foreach (MeshRenderer r in go.GetComponentsInChildren<MeshRenderer>(true))
			{
				r.useLightProbes = true;
			}
			
			Transform rHand = Util.FindTransform(GetRightHand(), "weapon1",true);
			Transform lHand = Util.FindTransform(GetLeftHand(), "weapon2",true);
			
			if(rHand != null)
			{
				// Destroy old weapon.
				for(int i = 0; i < rHand.childCount; i++)
				{
					Destroy(rHand.GetChild(i).gameObject);
				}

				if(wepOne != null)
				{
					Util.SetParentAndReset(wepOne.transform,rHand);
					// Texture 0 goes on the right-hand part and texture 1 on the left.
					foreach (MeshRenderer r in wepOne.GetComponentsInChildren<MeshRenderer>(true))
					{
						Texture2D weaponTexture = newWeaponData.GetModelTexture(0);
						if (weaponTexture)
						{
							r.material.mainTexture = weaponTexture;
						}
					}
					
					if (newWeaponData.isModelWithGlowMask)
					{
						foreach (MeshRenderer r in wepOne.GetComponentsInChildren<MeshRenderer>(true))
						{
							SetMaterialData(0, r, newWeaponData);
						}
					}
				}
			}
			
			if(lHand != null)
			{
				for(int k = 0; k < lHand.childCount; k++)
				{
					Destroy(lHand.GetChild(k).gameObject);
				}

				if(wepTwo != null)
				{
					Util.SetParentAndReset(wepTwo.transform,lHand);
					foreach (MeshRenderer r in wepTwo.GetComponentsInChildren<MeshRenderer>(true))
					{
						Texture2D weaponTexture = newWeaponData.GetModelTexture(1);
						if (weaponTexture)
						{
							r.material.mainTexture = weaponTexture;
						}
					}
					
					if (newWeaponData.isModelWithGlowMask)
					{
						foreach (MeshRenderer r in wepTwo.GetComponentsInChildren<MeshRenderer>(true))
						{
							SetMaterialData(1, r, newWeaponData);
						}
					}
				}
			}

			// The moved parts are no longer under go, so destroying it removes only what was left
			// behind.
			DestroyObject(go);
		}
		
		SetState(_state);
		
		// The helpers re-scan their materials so they include the new ones; Update recomputes glow
		// and alpha from _glowTime on the next frame.
		_shaderHelperAlphaAdditive.RefreshMaterialsList();
		_shaderHelperShopScreen.RefreshMaterialsList();
		
		_shaderHelperAlphaAdditive.glowIntensity = 0.0f;
		_shaderHelperAlphaAdditive.alphaIntensity = 0.0f;
	}
	
	void Clear()
	{
		_glowMaterials.Clear();
	}
	
	/// <summary>
	/// Reapplies the last weapon pose whenever the object is enabled again.
	/// </summary>
	void OnEnable()
	{
		SetState(_state);
	}
}
