/*
 * Dresses a home-screen costume model with a weapon and a helmet, using the front end's store
 * resource when present and otherwise loading through BundleManager. _isLoadingItems counts
 * outstanding loads: each request hides the object and increments it, each callback decrements it,
 * and the object is shown again once no load remains. A callback whose path no longer matches the
 * current item is discarded and its bundle handle released, so only the latest request is
 * attached. Bundle handles are cached per model path and released in OnDestroy, but only when no
 * load is pending.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using UnityEngine;

public class HomeScreenCostume : MonoBehaviour
{
	
	/// <summary>
	/// Animator parameter ids are hashed once and shared by all instances.
	/// </summary>
	private static int _gunType = Animator.StringToHash("gunType");
	private static int _exclusiveType = Animator.StringToHash("exclusiveType");
	
	/// <summary>
	/// Name of the controller folder and prefab; Init uses it only when the animator has no
	/// controller yet.
	/// </summary>
	public string animatorController;
	
	public Transform GetHead()
	{
		return _animator.GetBoneTransform(UnityEngine.HumanBodyBones.Head);
	}

	public Transform GetSpine()
	{
		return _animator.GetBoneTransform(UnityEngine.HumanBodyBones.Spine);
	}

	public Transform GetLeftHand()
	{
		return _animator.GetBoneTransform(UnityEngine.HumanBodyBones.LeftIndexProximal);
	}
	
	public Transform GetRightHand()
	{
		return _animator.GetBoneTransform(UnityEngine.HumanBodyBones.RightIndexProximal);
	}

	private Animator _animator;
	private WeaponData _currentWeaponData;
	private HelmetData _currentHelmetData;

	void Awake()
	{
		_animator = GetComponent<Animator>();
		mBundleHandleDict = new Dictionary<string, BundleHandle>();
	}

	void Update()
	{
		CostumeData costumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
	}

	void OnDestroy()
	{
		// With a load still pending the handles are neither released nor cleared.
		if(_isLoadingItems == 0)
		{
			foreach(KeyValuePair<string,BundleHandle> pair in mBundleHandleDict)
			{
				if(pair.Value != null)
					pair.Value.Release();
			}
			mBundleHandleDict.Clear();
		}

		_currentWeaponData =null;
		_currentHelmetData =null;
	}

	public void Init()
	{
		if(_animator.runtimeAnimatorController == null)
		{
			// With animatorController = "X" the path becomes
			// "BundleData/Animations/Controllers/X/X.prefab".
			string animControllerPath = string.Format("BundleData/Animations/Controllers/{0}/{0}.prefab", animatorController);
			FrontEnd frontEnd = (Main.Instance.CurrentGameMode as FrontEnd);
			GameObject animatorControllerPrefab = frontEnd.GetStoreResource(animControllerPath);
			HdDebug.Assert(animatorControllerPrefab != null, string.Format("No store resouce found {0}",animControllerPath));
			// The prefab is instantiated only to copy its animator's controller, and the copy is
			// destroyed straight after.
			GameObject animatorControllerResource = Instantiate(animatorControllerPrefab) as GameObject;
			_animator.runtimeAnimatorController = animatorControllerResource.GetComponent<Animator>().runtimeAnimatorController;
			Destroy(animatorControllerResource);
		}


		// The model stays hidden until a weapon or helmet load completes.
		gameObject.SetActive(false);
	}

	public void GiveWeapon(string weapon)
	{
		HdDebug.Assert(Main.Instance.Data.weapons.ContainsKey(weapon), " Cannot find weapon in data "+weapon );
		GiveWeapon(Main.Instance.Data.weapons[weapon]);
	}

	public void GiveWeapon(WeaponData weaponData)
	{
		FrontEnd frontEnd =(Main.Instance.CurrentGameMode as FrontEnd);
		_currentWeaponData = weaponData;
		// The ".fbx" suffix makes the path match both the resource key and the check in
		// OnWeaponAssetLoaded.
		string modelpath = weaponData.modelPath + ".fbx";
		GameObject GetModelResource = frontEnd.GetStoreResource(modelpath);
		//cancel last loading
		++_isLoadingItems;
		gameObject.SetActive(false);
		if(GetModelResource != null)
		{
			OnWeaponAssetLoaded(GetModelResource, modelpath);
		}
		else
		{
			BundleHandle bundleHandle;
			// A handle already cached for this path is reused rather than added a second time.
			if(mBundleHandleDict.ContainsKey(modelpath))
			{
				bundleHandle = mBundleHandleDict[modelpath];
			}
			else
			{
				bundleHandle = new BundleHandle(modelpath);
				mBundleHandleDict.Add(modelpath, bundleHandle);
			}
			BundleManager.Instance.LoadAssetAsync(modelpath, OnWeaponAssetLoaded, bundleHandle, BundleJob.AssetType.Item);
		}
	}
	
	private void OnWeaponAssetLoaded(UnityEngine.Object asset, string filePath)
	{
		HdDebug.Assert(asset != null, string.Format("Cannot load object {0}", filePath));

		--_isLoadingItems;

		// The comparison ignores case; a result for a weapon requested earlier and since replaced
		// is dropped and its handle released.
		if(_currentWeaponData == null || filePath.ToLower() != _currentWeaponData.modelPath.ToLower() + ".fbx")
		{
			if(mBundleHandleDict.ContainsKey(filePath))
			{
				mBundleHandleDict[filePath].Release();
				mBundleHandleDict.Remove(filePath);
			}

			// The object is shown again only if this was the last pending load and a weapon is
			// set.
			if(_isLoadingItems == 0 && _currentWeaponData != null)
				gameObject.SetActive(true);
			return;
		}

		gameObject.SetActive(true);
		// Only the "weapon1" and "weapon2" children are kept, moved onto the right and left hand
		// bones, and the leftover root is destroyed afterwards.
		GameObject go = Instantiate(asset) as GameObject;
		Singleton<HdShaderManager>.Instance.ApplyShaders_r(go);
		foreach (MeshRenderer r in go.GetComponentsInChildren<MeshRenderer>(true))
		{
			r.useLightProbes = true;
		}

		Transform wepOne = Util.FindTransform(go.transform, "weapon1");
		Transform wepTwo = Util.FindTransform(go.transform, "weapon2");
		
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
			}
		}

		DestroyObject(go);

		if(_animator)
		{
			// gunType gets the weapon's range as an integer; exclusiveType is 1 only for the
			// Exclusivity.Arnold value and 0 otherwise.
			int rowWeaponShopType = EnumUtils.enumToInt(_currentWeaponData.GetRange());

			_animator.SetInteger(_gunType,rowWeaponShopType);
			if(_currentWeaponData.exclusiveTo == WeaponData.Exclusivity.Arnold)
			{
				_animator.SetInteger(_exclusiveType, 1);
			}
			else
			{
				_animator.SetInteger(_exclusiveType, 0);
			}
		}

		// If another load began meanwhile, the object is hidden again until that one finishes.
		if(_isLoadingItems > 0)
			gameObject.SetActive(false);
	}

	public void GiveHelmet(string helmet)
	{
		HdDebug.Assert(Main.Instance.Data.helmets.ContainsKey(helmet), " Cannot find weapon in data "+helmet );
		GiveHelmet(Main.Instance.Data.helmets[helmet]);
	}

	public void GiveHelmet(HelmetData helmetData)
	{
		_currentHelmetData = helmetData;
		// An empty model path means no helmet: the old one is removed at once and nothing is
		// loaded.
		if(string.IsNullOrEmpty(helmetData.modelPath))
		{
			DestroyOldHelmet();
			return;
		}
		FrontEnd frontEnd = null;
		// Outside the front end the store lookup is skipped and the helmet always loads from a
		// bundle.
		if( Main.Instance.CurrentGameMode is FrontEnd )
			frontEnd =(Main.Instance.CurrentGameMode as FrontEnd);
		string modelpath = helmetData.modelPath + ".fbx";

		++_isLoadingItems;

		gameObject.SetActive(false);

		GameObject GetModelResource = frontEnd==null?null:frontEnd.GetStoreResource(modelpath);
		if(GetModelResource != null)
		{
			OnHelmetAssetLoaded(GetModelResource, modelpath);
		}
		else
		{
			BundleHandle bundleHandle;
			if(mBundleHandleDict.ContainsKey(modelpath))
			{
				bundleHandle = mBundleHandleDict[modelpath];
			}
			else
			{
				bundleHandle = new BundleHandle(modelpath);
				mBundleHandleDict.Add(modelpath, bundleHandle);
			}
			BundleManager.Instance.LoadAssetAsync(modelpath, OnHelmetAssetLoaded, bundleHandle, BundleJob.AssetType.Item);
		}
	}
	
	private void OnHelmetAssetLoaded(UnityEngine.Object asset, string filePath)
	{
		HdDebug.Assert(asset != null, string.Format("Cannot load object {0}", filePath));

		--_isLoadingItems;

		if(_currentHelmetData == null || filePath.ToLower() != _currentHelmetData.modelPath.ToLower() + ".fbx")
		{
			if(mBundleHandleDict.ContainsKey(filePath))
			{
				mBundleHandleDict[filePath].Release();
				mBundleHandleDict.Remove(filePath);
			}

			if(_isLoadingItems == 0 && _currentHelmetData != null)
				gameObject.SetActive(true);
			return;
		}

		gameObject.SetActive(true);
		GameObject go = Instantiate(asset) as GameObject;
		Singleton<HdShaderManager>.Instance.ApplyShaders_r(go);

		foreach (MeshRenderer r in go.GetComponentsInChildren<MeshRenderer>(true))
		{
			r.useLightProbes = true;
		}

		// The old helmet is removed only once the new model has arrived.
		DestroyOldHelmet();
		// The whole helmet model is attached under "Bip_Head"; if that bone is missing, the new
		// helmet stays unparented.
		Transform parentToAttach = Util.FindTransform(transform, "Bip_Head");
		if(parentToAttach != null)
		{
			Util.SetParentAndReset(go.transform,parentToAttach);
		}
		
		if(_animator)
		{
			int rowWeaponShopType = EnumUtils.enumToInt(_currentWeaponData.GetRange());

			_animator.SetInteger(_gunType,rowWeaponShopType);
			if(_currentWeaponData.exclusiveTo == WeaponData.Exclusivity.Arnold)
			{
				_animator.SetInteger(_exclusiveType, 1);
			}
			else
			{
				_animator.SetInteger(_exclusiveType, 0);
			}
		}

		if(_isLoadingItems > 0)
			gameObject.SetActive(false);
		
		// An open shop screen is told, by helmet id, that the model has finished loading.
		ShopScreen shopScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<ShopScreen>();
		if(shopScreen != null)
		{
			shopScreen.OnCostumeModelDownloaded(_currentHelmetData.id);
		}
	}

	private void DestroyOldHelmet()
	{
		Transform currentChildren= Util.FindTransform(transform,"Bip_Head");
		if(currentChildren != null)
		{
			for(int i = 0; i <currentChildren.childCount; ++i)
			{
				Destroy(currentChildren.GetChild(i).gameObject);
			}
		}
	}
	
	/// <summary>
	/// Loads requested but not yet called back; every request is matched by one decrement in its
	/// callback.
	/// </summary>
	private int _isLoadingItems = 0;
	private Dictionary<string,BundleHandle> mBundleHandleDict;

	void OnEnable()
	{
	}
	
	void OnDisable()
	{
		
	}
}
