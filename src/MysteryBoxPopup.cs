/*
 * Runs a slot-style reel popup for one mystery box. Init sets the box id and prices and fills a
 * horizontal strip of MysteryBoxItem views. The spin buttons only charge currency and raise a
 * saved per-box pending-spin count. Update starts the Spin coroutine whenever that count is
 * positive and the state is Idle. Spin picks the dropped entry, scrolls the strip while recycling
 * items from the left edge to the right, slows until the dropped item reaches the centre slot,
 * waits for the reward to be claimed, then takes one off the count. List order in _mysteryBoxItems
 * matches left-to-right screen order, and several methods index it by position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.SoundManager;
using Zenmetor.RuntimeDataProtection;

public class MysteryBoxPopup : NUIPopup 
{
	/// <summary>
	/// Optional effect prefabs. Each one is skipped when it is not assigned.
	/// </summary>
	public GameObject RewardEffect;
	public GameObject ClaimEffect;
	public GameObject ClaimRewardGlowEffect;
	/// <summary>
	/// Seconds before a spawned RewardEffect instance is destroyed.
	/// </summary>
	public float RewardEffectLifetime = 2f;
	/// <summary>
	/// Seconds between the first and the second ClaimEffect instance in Spin.
	/// </summary>
	public  float ClaimEffectLag = 0.3f;
	/// <summary>
	/// Seconds before the glow effect instance is destroyed.
	/// </summary>
	public float ClaimRewardGlowEffectLag = 3f;
	/// <summary>
	/// Set by AddWeaponPartRewarditem when a win completes a weapon's parts. Each paid spin clears
	/// it. ShowWeaponPartRewardPopup reads it once the pending-spin count reaches zero.
	/// </summary>
	BoxData WeaponPartReceived;
	
	/// <summary>
	/// Local-space spacing between neighbouring items during the initial fill. It also scales the
	/// recycle threshold in both spin loops.
	/// </summary>
	const float MysteryBoxItemOffset = 400;
	/// <summary>
	/// Box id used for every stats lookup. Init replaces this default.
	/// </summary>
	string _boxName = "box_rp";

 
	UILabel _title;
	UILabel _label;
	UIMainButton _spinOnceButton;
	UIMainButton _spinFiveTimesButton;
	UIMainButton _spinTenTimesButton;
	UIMainButton _stopButton;
	UIMainButton freeSpinButton;
	UILabel freeSpinCount;
	
	UISprite _lowerArrow;
	UISprite _upperArrow;
	
	UIDraggablePanel _dragPanel;
	BoxCollider _dragInput;
	Transform _treeContainer;
	/// <summary>
	/// Items in left-to-right order. The centre slot is index _numMysteryBoxItems / 2, which is
	/// where both spin loops stop the target.
	/// </summary>
	List<MysteryBoxItem> _mysteryBoxItems = new List<MysteryBoxItem>();
	GameObject _effect;
	
 
	/// <summary>
	/// Moves Idle to Spinning to Stopped and back to Idle. Update uses Idle as the signal that a
	/// queued spin may start.
	/// </summary>
	State _state = State.Idle;
	
	/// <summary>
	/// Number of tier-visible entries, which equals the strip length after FillItems. Spin and
	/// SpinToBoxItem derive the centre index and the recycle threshold from it.
	/// </summary>
	int _numMysteryBoxItems;
 
	/// <summary>
	/// Large collider created once in OnActivate. Spin enables it while a spin runs, and the claim
	/// handler disables it after the last queued spin.
	/// </summary>
	BoxCollider _collider;
	UITexture _fadeSprite;
	
	/// <summary>
	/// RP prices come only from Init and start at 0. A price of 0 makes that currency branch
	/// unreachable in the button handlers.
	/// </summary>
	int _spinOncePriceRP;
	int _spinFiveTimesPriceRP;
	int _spinTenTimesPriceRP;

	/// <summary>
	/// Defaults until Init overwrites them. Hard currency is tried before RP in each spin handler.
	/// </summary>
	int _spinOncePriceHC = 10;
	int _spinFiveTimesPriceHC = 30;
	int _spinTenTimesPriceHC = 80;
	
	/// <summary>
	/// Id of the entry chosen by DropItem. It is cast to string at each comparison.
	/// </summary>
	private Encrypted<string> droppedItem;
 
	
	public static MysteryBoxPopup Open()
	{
		return NUIWindow.Open<MysteryBoxPopup>();
	}
	
	public override float GetFadeAlpha()
	{
		return 0f;
	}
	
	public override bool IsBlockingInput()
	{
		return false;
	}
	
	public override bool IsCached()
	{
		// Caching is allowed only when Main exists, a QualitySetter is present, and that setter
		// enables screen caching.
		return Main.Exists && Main.Instance.QualitySetter != null && Main.Instance.QualitySetter.ScreenCachingEnabled;
	}
	
	public string BoxName{ get{return _boxName;} }
	
	public State mBoxState
	{
		get { 
			// Reports Idle while a spin button is still visible, even if _state has already moved
			// on in the same frame.
			if(_spinOnceButton.gameObject.activeSelf || _spinFiveTimesButton.gameObject.activeSelf) // hack for instant spin state change (Idle to Stop)
			{
				return State.Idle;
			}
			
			return _state;
		}		
	}
	
	//refers if this mystery box is the default one.
	public bool IsThisDefaultMysteryBox
	{
		get
		{
			// Compared with the common default id from game data. Only the default box also draws
			// on the global free-spin pool.
			return (_boxName == Main.Instance.Data.common.defaultMysteryBoxId);
		}
	}
	
	//refers to number of free spins available
	public int FreeSpinsLeft
	{
		get 
		{
			// Per-box free spins, plus the global freeMysteryBoxSpin pool for the default box
			// only. For example, 2 global and 1 local on the default box gives 3.
			int numOfLocalFreeSpins = Main.Instance.PlayerInfo.stats.GetMysteryBoxFreeSpinCount(_boxName);
			if (IsThisDefaultMysteryBox)
				return Main.Instance.PlayerInfo.stats.freeMysteryBoxSpin + numOfLocalFreeSpins;

			return numOfLocalFreeSpins;
		}
	}
	
	void Awake()
	{
		// Moves the popup 0.5 units along negative z.
		transform.position += Vector3.forward * -0.5f;

		// Both labels are looked up at the same path.
		GetComponent( ref _title, "Top/ItemName" );
		GetComponent( ref _label, "Top/ItemName" );
		
		GetComponent( ref _spinOnceButton, "Bottom/SpinOnceButton" );
		// Does not spin directly. It charges the player and adds one pending spin, which Update
		// then turns into a Spin coroutine. Save runs in every branch, including the
		// not-enough-money one.
		_spinOnceButton.onClick = () => { 

			var spinSound = SoundManager.Instance.GetEffect("chance_click");
			if(null != spinSound)
			{
				spinSound.Play();
				spinSound.Dispose();
			}
			
			WeaponPartReceived = null;
			// Hard currency wins when it is priced and affordable, otherwise RP. For example, HC
			// price 10 with 5 held, and RP price 100 with 200 held, takes the RP branch.
			if(_spinOncePriceHC > 0 && Main.Instance.PlayerInfo.stats.hardCurrency >= _spinOncePriceHC)
			{
				Main.Instance.PlayerInfo.stats.SpendMoney("hard", _spinOncePriceHC, "OneSpin_" + _boxName, "MysteryBox");
				Main.Instance.PlayerInfo.stats.AddMysteryBoxSpinCount(_boxName, 1);
			}
			else if(_spinOncePriceRP > 0 && Main.Instance.PlayerInfo.stats.rp >= _spinOncePriceRP)
			{
				Main.Instance.PlayerInfo.stats.SpendMoney("rp", _spinOncePriceRP, "OneSpin_" + _boxName, "MysteryBox");
				Main.Instance.PlayerInfo.stats.AddMysteryBoxSpinCount(_boxName, 1);
			}
			else
			{
				Main.Instance.Nui.ShowNotEnoughMoney(_spinOncePriceHC <= 0 ? "rp" : "hard", _spinOncePriceHC);
			}
			Main.Instance.PlayerInfo.Save();
		};
		
		GetComponent( ref _spinFiveTimesButton, "Bottom/SpinFiveTimesButton" );
		// Same flow as the single spin but queues 5 pending spins. Spin consumes one per run, and
		// Update chains the runs.
		_spinFiveTimesButton.onClick = () => { 

			var spinSound = SoundManager.Instance.GetEffect("chance_click");
			if(null != spinSound)
			{
				spinSound.Play();
				spinSound.Dispose();
			}

			WeaponPartReceived = null;
			if(_spinFiveTimesPriceHC > 0 && Main.Instance.PlayerInfo.stats.hardCurrency >= _spinFiveTimesPriceHC)
			{
				Main.Instance.PlayerInfo.stats.SpendMoney("hard", _spinFiveTimesPriceHC, "FiveSpins_" + _boxName, "MysteryBox");
				Main.Instance.PlayerInfo.stats.AddMysteryBoxSpinCount(_boxName, 5);
			}
			else if(_spinFiveTimesPriceRP > 0 && Main.Instance.PlayerInfo.stats.rp >= _spinFiveTimesPriceRP)
			{
				Main.Instance.PlayerInfo.stats.SpendMoney("rp", _spinFiveTimesPriceRP, "FiveSpins_" + _boxName, "MysteryBox");
				Main.Instance.PlayerInfo.stats.AddMysteryBoxSpinCount(_boxName, 5);
			}
			else
			{
				Main.Instance.Nui.ShowNotEnoughMoney(_spinOncePriceHC <= 0 ? "rp" : "hard", _spinOncePriceHC);
			}
			Main.Instance.PlayerInfo.Save();
		};

		// The ten-spin button may not exist in the prefab. Every later use checks it for null.
		Util.TryGetComponent(this, ref _spinTenTimesButton, "Bottom/SpinTenTimesButton");
		if (_spinTenTimesButton != null)
		{
			// Queues 10 pending spins after charging hard currency or RP.
			_spinTenTimesButton.onClick = () => { 

				var spinSound = SoundManager.Instance.GetEffect("chance_click");
				if(null != spinSound)
				{
					spinSound.Play();
					spinSound.Dispose();
				}

				WeaponPartReceived = null;
				if(_spinTenTimesPriceHC > 0 && Main.Instance.PlayerInfo.stats.hardCurrency >= _spinTenTimesPriceHC)
				{
					Main.Instance.PlayerInfo.stats.SpendMoney("hard", _spinTenTimesPriceHC, "TenSpins_" + _boxName, "MysteryBox");
					Main.Instance.PlayerInfo.stats.AddMysteryBoxSpinCount(_boxName, 10);
				}
				else if(_spinTenTimesPriceRP > 0 && Main.Instance.PlayerInfo.stats.rp >= _spinTenTimesPriceRP)
				{
					Main.Instance.PlayerInfo.stats.SpendRP(_spinTenTimesPriceRP, "TenSpins_" + _boxName, "MysteryBox");
					Main.Instance.PlayerInfo.stats.AddMysteryBoxSpinCount(_boxName, 10);
				}
				else
				{
					Main.Instance.Nui.ShowNotEnoughMoney(_spinOncePriceHC <= 0 ? "rp" : "hard", _spinOncePriceHC);
				}
				Main.Instance.PlayerInfo.Save();
			};
		}
		
		// Hidden while idle. Spin later shows it and assigns the claim handler.
		GetComponent( ref _stopButton, "Bottom/StopButton" );
		_stopButton.onClick = () => { 
		};

		GetComponent ( ref freeSpinButton, "Bottom/FreeSpin");
		GetComponent ( ref freeSpinCount, "Bottom/FreeSpin/Label2");
		// Queues one spin and uses up one free spin. For the default box the global pool is used
		// first, then the per-box count. For example, global 0 and local 2 sets local to 1. With
		// no free spins left it only saves.
		freeSpinButton.onClick = () =>
		{
			if(FreeSpinsLeft > 0)
			{
				Main.Instance.PlayerInfo.stats.AddMysteryBoxSpinCount(_boxName,1);
				int assignedValue = (Main.Instance.PlayerInfo.stats.GetMysteryBoxFreeSpinCount(_boxName) - 1);
				if (IsThisDefaultMysteryBox)
				{
					if (Main.Instance.PlayerInfo.stats.freeMysteryBoxSpin > 0)
						Main.Instance.PlayerInfo.stats.freeMysteryBoxSpin -= 1;
					else
						Main.Instance.PlayerInfo.stats.SetMysteryBoxFreeSpinCount(_boxName,assignedValue);
				}
				else
				{
					Main.Instance.PlayerInfo.stats.SetMysteryBoxFreeSpinCount(_boxName,assignedValue);
				}
			}
			Main.Instance.PlayerInfo.Save();
		}; 
		
		
		// These paths must exist in the prefab. Otherwise Find returns null and the following
		// GetComponent call throws.
		_lowerArrow = transform.Find( "Center/LowerArrow" ).GetComponent<UISprite>();
		_upperArrow = transform.Find( "Center/UpperArrow" ).GetComponent<UISprite>();
		
		_dragPanel = transform.Find( "Items/List" ).GetComponent<UIDraggablePanel>();
		 
		_dragInput = transform.Find( "Items/List/Input" ).GetComponent<BoxCollider>();

		_treeContainer = transform.Find( "Items/List/Tree" );
		_effect = transform.Find( "Effect" ).gameObject;
		 
		 
	}
	
	void Start()
	{
	}
	
	/// <summary>
	/// Seeds UnityEngine.Random with the per-box seed stored in player stats, then lets
	/// BoxData.GetFromBox pick the entry and stores its id.
	/// </summary>
	void DropItem()
	{        
		UnityEngine.Random.seed = Main.Instance.PlayerInfo.stats.GetMysteryBoxSpinSeed(_boxName);
		droppedItem = BoxData.GetFromBox(_boxName).id;        
		Debug.Log("Dropped item: "+BoxData.GetById(_boxName, (string) droppedItem).valuable+"/ "+BoxData.GetById(_boxName, (string) droppedItem).item+"/ "+BoxData.GetById(_boxName, (string) droppedItem).amount);
	}
	
	/// <summary>
	/// Returns -1 when no item in the strip has this id.
	/// </summary>
	int GetItemIndex(string itemId)
	{
		return _mysteryBoxItems.FindIndex( obj => obj.itemData.id == itemId );
	}
	
	int GetDroppedItemIndex()
	{
		return _mysteryBoxItems.FindIndex( obj => obj.itemData.id == (string) droppedItem );
	}
	
	/// <summary>
	/// Throws if the dropped id is not in the strip, because FindIndex returns -1.
	/// </summary>
	MysteryBoxItem GetWinningMysteryBoxItem()
	{
		MysteryBoxItem winningItem = _mysteryBoxItems[GetDroppedItemIndex()];
		return winningItem;
	}
	
	/// <summary>
	/// During the initial fill, items alternate sides so the first entry ends at the centre index.
	/// With five entries the x positions go 0, -400, +400, -800, +800, giving list order -800,
	/// -400, 0, 400, 800 with the first entry at index 2, which is 5/2. Later calls append at the
	/// right end, using the spacing between the first two items, so they need at least two items.
	/// </summary>
	MysteryBoxItem AddMysteryBoxItem( BoxData boxData, bool initialFill )
	{
		MysteryBoxItem itemComponent = Create<MysteryBoxItem>( "MysteryBoxItem" );
		itemComponent.transform.SetParent( _treeContainer );
		itemComponent.transform.Reset();
		 
		bool addToFirst = false;
		if( initialFill )
		{
			if( _mysteryBoxItems.Count == 0 )
				itemComponent.transform.localPosition = Vector3.zero;
			else if( _mysteryBoxItems.Count % 2 == 0 )
			{
				itemComponent.transform.localPosition = _mysteryBoxItems.Last().transform.localPosition + Vector3.right * MysteryBoxItemOffset;
				addToFirst = false;
			}
			else
			{
				itemComponent.transform.localPosition = _mysteryBoxItems.First().transform.localPosition - Vector3.right * MysteryBoxItemOffset;
				addToFirst = true;
			}
		}
		else
		{
			// Measures spacing from the current positions rather than the constant, so it follows
			// whatever layout the strip already has.
			Vector3 delta = _mysteryBoxItems[1].transform.localPosition - _mysteryBoxItems[0].transform.localPosition;
			itemComponent.transform.localPosition = _mysteryBoxItems.Last().transform.localPosition + delta;
		}
			
		itemComponent.Init( boxData );
		
		if( addToFirst )
			_mysteryBoxItems.Insert( 0, itemComponent );
		else
			_mysteryBoxItems.Add( itemComponent );
			
		// Keeps the drag collider centred on the items after each insertion.
		CorrectDragInput();
		return itemComponent;
	}
	
	/// <summary>
	/// Moves the entry at itemIndex to the far right end. The current last item takes its old slot
	/// and world position, the original view is destroyed, and its data is re-added on the right.
	/// Spin uses this so the dropped entry still has to scroll toward the centre.
	/// </summary>
	MysteryBoxItem ForceItemReappearing( int itemIndex )
	{
		MysteryBoxItem item = _mysteryBoxItems[itemIndex];
		_mysteryBoxItems.RemoveAt( itemIndex );
		
		MysteryBoxItem last = _mysteryBoxItems[_mysteryBoxItems.Count - 1];
		_mysteryBoxItems.RemoveAt( _mysteryBoxItems.Count - 1 );
		
		last.transform.position = item.transform.position;
		_mysteryBoxItems.Insert( itemIndex, last );
		
		BoxData containedData = item.itemData;
		Destroy( item.gameObject );
		
		return AddMysteryBoxItem( containedData, false );
	}
	
	
	/// <summary>
	/// Sets the drag collider's world x to the mean x of all items and keeps its y and z. Callers
	/// only reach here with a non-empty list; an empty one would divide 0 by 0.
	/// </summary>
	void CorrectDragInput()
	{
		Vector3 position = _dragInput.transform.position;
		position.x = 0;
		foreach( MysteryBoxItem item in _mysteryBoxItems )
			position.x += item.transform.position.x;
			
		position.x /= _mysteryBoxItems.Count;
		_dragInput.transform.position = position;
	}
	
	/// <summary>
	/// Destroys every item view and empties the list. _numMysteryBoxItems is left for FillItems to
	/// reset.
	/// </summary>
	void CleanupMysteryBoxItems()
	{
		foreach( MysteryBoxItem item in _mysteryBoxItems )
			Destroy( item.gameObject );
			
		_mysteryBoxItems.Clear();
	}
	
	/// <summary>
	/// Rebuilds the strip from the box's entries. An entry whose weapon, helmet or costume already
	/// has all its parts gets weight 0. Only entries visible for the current tier are added, so the
	/// strip length matches _numMysteryBoxItems.
	/// </summary>
	void FillItems()
	{
		CleanupMysteryBoxItems();

		IEnumerable<BoxData> items = BoxData.AllInBox( _boxName );
		// Counts visible entries before the loop so the count is known up front. The sequence is
		// enumerated again below.
		_numMysteryBoxItems = items.Count(b => b.VisibleForCurrentTier());
		 
		foreach( BoxData bData in items )
		{
			var shopItem = Main.Instance.ShopData.GetStoreItem(bData.item);
			
			if( shopItem is WeaponShopItem )
			{
				var weaponItem = shopItem as WeaponShopItem;
				if(weaponItem.GetWeaponData().weaponParts > 0)
				{
					int PartsCollected = Main.Instance.PlayerInfo.weapons.GetWeaponPartsCollected(weaponItem.GetWeaponData().id);
				
					// Zeroing the weight only applies to items that have parts at all, meaning a
					// parts total above 0.
					if(PartsCollected == weaponItem.GetWeaponData().weaponParts)
					{
						bData.weight = 0;
					}
				}
			}
			
			if( shopItem is HelmetShopItem )
			{
				var helmetItem = shopItem as HelmetShopItem;
				if(helmetItem.GetHelmetData().helmetParts > 0)
				{
					int PartsCollected = Main.Instance.PlayerInfo.helmets.GetHelmetPartsCollected(helmetItem.GetHelmetData().id);
				
					if(PartsCollected == helmetItem.GetHelmetData().helmetParts)
					{
						bData.weight = 0;
					}
				}
			}
			
			if( shopItem is CostumeShopItem )
			{
				var costumeItem = shopItem as CostumeShopItem;
				if(costumeItem.GetCostumeData().costumeParts > 0)
				{
					int PartsCollected = Main.Instance.PlayerInfo.costumes.GetCostumePartsCollected(costumeItem.GetCostumeData().id);
				
					if(PartsCollected == costumeItem.GetCostumeData().costumeParts)
					{
						bData.weight = 0;
					}
				}
			}
			
			// _numMysteryBoxItems counts only the entries visible for the current tier. The
			// centre-index and wrap maths assume all of them were added.
			if(bData.VisibleForCurrentTier())
			{
				AddMysteryBoxItem( bData, true );
			}
		}
	}
	
	/// <summary>
	/// Resets the popup for each activation: rebuilds items, shows the paid spin buttons, hides
	/// stop and free-spin, and returns to Idle.
	/// </summary>
	protected override void OnActivate()
	{
		FillItems();
		
		_spinOnceButton.gameObject.SetActive(true);
		_spinFiveTimesButton.gameObject.SetActive(true);
		if (_spinTenTimesButton != null)
			_spinTenTimesButton.gameObject.SetActive(true);
		_stopButton.gameObject.SetActive(false);
		freeSpinButton.gameObject.SetActive(false);
 
		_state = State.Idle;
		
		// The blocking collider is created once and reused on later activations. It stays disabled
		// until Spin enables it.
		if( _collider == null )
		{
			_collider = gameObject.AddComponent<BoxCollider>();
			_collider.size = new Vector3( 3000, 2000, 0.01f );
			_collider.center = Vector3.zero;
			_collider.enabled = false;
		}
		
		// The fade sprite is recreated on every activation. It starts as fully transparent black
		// and Spin tweens it to half alpha.
		if( _fadeSprite != null )
			Destroy( _fadeSprite.gameObject );
		_fadeSprite = AttachPrefab<UITexture>( "WhiteSprite", transform );
		_fadeSprite.color = new Color( 0, 0, 0, 0 );
		_fadeSprite.depth = -1;
		 
		// 100 units larger than the screen in each direction so the fade covers the edges.
		_fadeSprite.SetSize( UIUtil.ScreenWidth() + 100, UIUtil.ScreenHeight() + 100 );
		_fadeSprite.cachedTransform.SetLocalZ( 1 );
	}
	
	/// <summary>
	/// If the popup closes while a spin is in the Stopped phase, meaning it has decelerated but not
	/// yet returned to Idle, the winning reward is granted here and one pending spin is consumed
	/// and saved.
	/// </summary>
	protected override void OnDeactivate()
	{
		if (_state == MysteryBoxPopup.State.Stopped)
		{
			GetWinningMysteryBoxItem().ReciveReward();
			Main.Instance.PlayerInfo.stats.SubMysteryBoxSpinCount(_boxName,1);
			Main.Instance.PlayerInfo.Save();
		}
		
		base.OnDeactivate();
	}
 
	 
	/// <summary>
	/// Sequence: ramp up, run at full speed for a random 1–1.5 s, slow down onto the dropped item,
	/// play the claim effects, wait for the claim and any RewardPopup, then restore the buttons and
	/// consume one pending spin. Setting Spinning before the first yield keeps Update from starting
	/// a second copy.
	/// </summary>
	IEnumerator Spin() // coroutine = easier way to keep spinning items *AND* take some time (seconds) to stop
	{  
		HdDebug.Log(" MysteryBox : Spin: ");
		_state = State.Spinning;
		_collider.enabled = true;
		_spinOnceButton.gameObject.SetActive(false);
		_spinFiveTimesButton.gameObject.SetActive(false);
		if (_spinTenTimesButton != null)
			_spinTenTimesButton.gameObject.SetActive(false);
		_stopButton.gameObject.SetActive(false);
		freeSpinButton.gameObject.SetActive(false);
		_dragInput.enabled = false;
		
		// _spinAcceleration acts as a countdown timer. Velocity rises 5 per second to a cap of 7,
		// which takes 1.4 s, so the timer falls from 6 to about 4.6 before it is replaced by the
		// random value.
		float _spinVelocity = 0.0f;
		float _spinAcceleration = 6.0f;
		
		var waitForEndOfFrame = new WaitForEndOfFrame();
		
		// Picks the winner before any movement so the slowdown phase has a target.
		DropItem(); // Randomize th item index
		var spinSound = SoundManager.Instance.GetEffect("mysterybox_spin_loop");
		ISoundEffectInstance spinSoundInstance = null;
		if(null != spinSound)
		{
			spinSoundInstance = spinSound.SpawnInstance();
			spinSoundInstance.Play();
			spinSound.Dispose();

		}
		
		// isRandomFixed makes the timer replacement happen once. isReappearingFix makes the move
		// to the right end happen once.
		bool isRandomFixed = false;
		bool isReappearingFix = false;
		int numGeneratedItems = _numMysteryBoxItems;
		
		while( _state == State.Spinning || _spinVelocity > 0 || numGeneratedItems < _numMysteryBoxItems)
		{
			if( _state == State.Spinning || numGeneratedItems < _numMysteryBoxItems )
			{
				// Mathf.Min clamps the velocity to exactly 7, so the Approximately check below
				// becomes true on the first frame at full speed.
				_spinVelocity = Mathf.Min( 7.0f, _spinVelocity + 5.0f * Time.deltaTime );
				if( Mathf.Approximately( 7.0f, _spinVelocity ) && !isRandomFixed )
				{
					isRandomFixed = true;
					float _rndRange = Random.Range( 1.0f, 1.5f );
					_spinAcceleration = _rndRange;
					// Fades the backdrop to alpha 0.5 over 0.15 s.
					TweenAlpha.Begin( _fadeSprite.gameObject, 0.15f, 0.5f );
					
				}
				
				if( _spinAcceleration >= 0.0f )
				{
					_spinAcceleration -= Time.deltaTime;

					// Stopped ends the speed-up branch. The loop keeps running through the
					// slowdown branch while velocity stays above 0.
					if( _spinAcceleration < 0.0f )
						_state = State.Stopped;
				}
			}
			else
			{
				// If the dropped item sits at or left of index N/2 - 2 (for N = 9 that is index 2,
				// with the centre at 4), it is moved to the right end once.
				if( !isReappearingFix && GetDroppedItemIndex() <= _numMysteryBoxItems/2 - 2 )
				{
					ForceItemReappearing( GetDroppedItemIndex() );
					isReappearingFix = true;	
				}

				// Negative while the dropped item is still right of the arrow.
				float _delta = _upperArrow.transform.position.x - _mysteryBoxItems[GetDroppedItemIndex()].transform.position.x;
				
				if( _delta < 0 ) // The animation isn't tied to time, but on seperate movements. Therefore a slowing factor is used here ... <= issue: animations depend on frame/second
				{
					float _deltaAbs = Mathf.Abs(_delta);
					// Caps the speed in proportion to the remaining distance, with full speed at 3
					// units or more. For example, a delta of -1.5 gives factor 0.5 and a cap of
					// 3.5.
					float _factor = Mathf.Clamp01( _deltaAbs/3 );
					float _cap = Mathf.Lerp( 0, 7, _factor );
					_spinVelocity = Mathf.Min( _spinVelocity, _cap );

					// Below 0.2 the speed snaps to 0. Once the state is Stopped and velocity is 0,
					// the loop condition also fails, so the loop ends whether or not the break
					// runs.
					if( _spinVelocity <= 0.2f )
					{
						_spinVelocity = 0;
						if( GetDroppedItemIndex() == _numMysteryBoxItems / 2 )
							break;
					}
					
				}
			}

			// Dividing by timeScale cancels game-time scaling. At timeScale 0.5 the step follows
			// real time.
			foreach( MysteryBoxItem item in _mysteryBoxItems )
				item.transform.position -= Vector3.right * _spinVelocity * (Time.deltaTime / Time.timeScale);

			// Recycles items that pass the left limit. With N = 9, integer division gives 4 × 400,
			// so the limit is x < -1600. Each one is destroyed and its data appended on the right.
			// The loop bound caps the number of recycles per frame at the list size.
			for( int i = 0; i < _mysteryBoxItems.Count; i++ )
			{
				if( _mysteryBoxItems[0].transform.localPosition.x < -1 * ( _numMysteryBoxItems/2 ) * MysteryBoxItemOffset)
				{
					BoxData containedData = _mysteryBoxItems[0].itemData;
					Destroy( _mysteryBoxItems[0].gameObject );
					_mysteryBoxItems.RemoveAt( 0 );

					AddMysteryBoxItem( containedData, false );
					numGeneratedItems++;
					if(spinSoundInstance != null) 
					{
						spinSoundInstance.Play();
					}
				}
				else
					break;
			}
			
			CorrectDragInput();

			yield return waitForEndOfFrame;
		}

		// The winner is whatever item holds the dropped id, even if it stopped off centre.
		var winningItemData = GetWinningMysteryBoxItem().itemData;
		// If the player already has maximum parts for a weapon then respin
		if(Main.Instance.Data.weapons.ContainsKey(winningItemData.item))
		{
			WeaponData weaponWinningItem = Main.Instance.Data.weapons[winningItemData.item];
			int partscollected = Main.Instance.PlayerInfo.weapons.GetWeaponPartsCollected(winningItemData.item);
			// The weapon's parts are already complete, so Respin starts a new Spin and this run
			// ends without a claim.
			if (weaponWinningItem.weaponParts > 0 && weaponWinningItem.weaponParts == partscollected)
			{
				Respin();
				yield break;
			}
		}
		GameObject _claimEffectObj = null;
		if( ClaimEffect )
		{
			// The first claim effect is created and the glow is added to it. A second copy follows
			// after ClaimEffectLag. Each claim instance lives 1.2 s.
			_claimEffectObj = Instantiate( ClaimEffect, _effect.transform.position, _effect.transform.localRotation ) as GameObject;
			_claimEffectObj.SetParent( _effect.gameObject ); 
			if (ClaimRewardGlowEffect)
			{
				// The prefab's own position is used as an offset from the effect anchor. Its z is
				// then restored in local space after parenting.
				Vector3 posOffset = ClaimRewardGlowEffect.transform.position;
				GameObject _rewardGlowEffectObj = Instantiate( ClaimRewardGlowEffect, _effect.transform.position + posOffset, _effect.transform.localRotation ) as GameObject;
				_rewardGlowEffectObj.SetParent( _effect.gameObject ); 
				Vector3 finalPos = _rewardGlowEffectObj.transform.localPosition;
				_rewardGlowEffectObj.transform.localPosition = new Vector3(finalPos.x,finalPos.y,posOffset.z);
				Destroy( _rewardGlowEffectObj, ClaimRewardGlowEffectLag );
			}
			Destroy( _claimEffectObj, 1.2f );
		
			yield return new WaitForSeconds(ClaimEffectLag);

			GameObject claimEffectObj = Instantiate( ClaimEffect, _effect.transform.position, _effect.transform.localRotation ) as GameObject;
			claimEffectObj.SetParent( _effect.gameObject ); 
			Destroy( claimEffectObj, 1.2f );
		}
		
		// Fetched now but played only after the item animation near the end.
		var claimEffectSound = SoundManager.Instance.GetEffect("mb_claim");
		
		var rewardEffectSound = SoundManager.Instance.GetEffect("mysterybox_reward");
		if(null != rewardEffectSound)
		{
			rewardEffectSound.Play();
			rewardEffectSound.Dispose();
		}

		yield return new WaitForSeconds(1.2f);
		
		var mbSpin = SoundManager.Instance.GetEffect("cam_enter_melee");
		if(null != mbSpin)
		{
			mbSpin.Play();
			mbSpin.Dispose();
		}
		
		// Read before the claim. A valuable win rebuilds the strip afterward, because part counts
		// and weights may have changed.
		bool _reFill = winningItemData.IsValuable();
		
		// Must run before the claim updates part counts. It compares the parts already collected
		// plus this amount against the total.
		AddWeaponPartRewarditem(winningItemData);
		
		bool claimed = false;
		_stopButton.SetText( Singleton<HdLocalizationManager>.Instance.Localize("loc_mysterybox_button_claim"), string.Empty );
		_stopButton.SetStyle( UIMainButton.Style.Normal );
		_stopButton.gameObject.SetActive(true);
		// The claimed flag keeps repeated taps from granting twice. The collider and backdrop are
		// released only when this is the last queued spin: the count is still 1 here because the
		// decrement comes later.
		_stopButton.onClick = () =>
		{
			if (!claimed)
			{
				using(var buttonSound = SoundManager.Instance.GetEffect("mission_complete_reward_reveal"))
				{
					if( null != buttonSound )
					{
						buttonSound.Play();
						buttonSound.Dispose();
					}
				}
				claimed = true;
				GetWinningMysteryBoxItem().ReciveReward();
				

				if (_claimEffectObj)
					Destroy( _claimEffectObj, 0.25f );					

				_stopButton.SetStyle( UIMainButton.Style.Disabled);
				if (Main.Instance.PlayerInfo.stats.GetMysteryBoxSpinCount(_boxName) <=1)
				{
					_collider.enabled = false;
					TweenAlpha.Begin( _fadeSprite.gameObject, 0.15f, 0f );
				}
			}
		};
		
		// Waits until the item reports its reward as received, whichever path granted it.
		while( !GetWinningMysteryBoxItem().IsRewardReceived() )
		{
			yield return waitForEndOfFrame;
		}
		
		yield return new WaitForSeconds(1f); // Delay to make the reward popup more forgiving. && to prevent accidential clicking on reward popup before desrired action.
		
		// Keeps the popup parked while any RewardPopup window is open.
		while( Main.Instance.Nui.windowManager.FindActiveWindowOfType<RewardPopup>() != null )
		{
			yield return null;
		}

		if (RewardEffect)
		{
			Vector3 posOffset = RewardEffect.transform.position;
			GameObject rewardEffectObj = Instantiate( RewardEffect, _effect.transform.position + posOffset, _effect.transform.localRotation ) as GameObject;
			rewardEffectObj.SetParent( _effect.gameObject );

			Destroy( rewardEffectObj, RewardEffectLifetime );
		}
		
		// The wait matches the duration passed to Animate, so the claim sound plays after the item
		// animation.
		float _lag = 0.6f;
		GetWinningMysteryBoxItem().Animate(_lag);
		yield return new WaitForSeconds(_lag);
		
		if(null != claimEffectSound)
		{
			claimEffectSound.Play();
			claimEffectSound.Dispose();
		}
		
		// The stop button is returned to normal style with a no-op click before it is hidden.
		_stopButton.SetStyle( UIMainButton.Style.Normal );
		_stopButton.onClick = () => {};
		_dragInput.enabled = true;
		_spinOnceButton.gameObject.SetActive(true);
		_spinFiveTimesButton.gameObject.SetActive(true);
		if (_spinTenTimesButton != null)
			_spinTenTimesButton.gameObject.SetActive(true);
		_stopButton.gameObject.SetActive(false);
		freeSpinButton.gameObject.SetActive(false);
		// When free spins remain, the free-spin button takes the single-spin button's place and
		// shows the remaining count.
		if(FreeSpinsLeft > 0)
		{
			freeSpinButton.gameObject.SetActive(true);
			_spinOnceButton.gameObject.SetActive(false);
			freeSpinButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_free_spin"),string.Format("x{0}",FreeSpinsLeft));
		}
		// Consumes this spin. Once _state is Idle below, Update starts the next spin if the count
		// is still positive.
		Main.Instance.PlayerInfo.stats.SubMysteryBoxSpinCount(_boxName,1);
		Main.Instance.PlayerInfo.Save();
		
		_state = State.Idle;

		if( _reFill )
		{
			FillItems();						
		}

		// The weapon-part popup appears only after the whole queued batch has finished.
		if(Main.Instance.PlayerInfo.stats.GetMysteryBoxSpinCount(_boxName) <= 0)
			ShowWeaponPartRewardPopup();
		
		if(spinSoundInstance != null)
		{
			spinSoundInstance.Dispose();
		}
	}
	
	/// <summary>
	/// Calls Add and then Sub on the spin count, leaving it unchanged, then saves. It then restarts
	/// Spin, which picks a new dropped item.
	/// </summary>
	void Respin()
	{
		StopAllCoroutines();
		
		Main.Instance.PlayerInfo.stats.AddMysteryBoxSpinCount(_boxName, 1);
		Main.Instance.PlayerInfo.stats.SubMysteryBoxSpinCount(_boxName, 1);
		Main.Instance.PlayerInfo.Save();	

		_state = State.Idle;
		
		int countOfSpins = Main.Instance.PlayerInfo.stats.GetMysteryBoxSpinCount(_boxName);
		HdDebug.Log(" MysteryBox : Respinning count : "+countOfSpins.ToString());
		
		StopAllCoroutines();
		StartCoroutine(Spin());
	}

	/// <summary>
	/// Starts queued spins and recomputes item scale and title fade every frame.
	/// </summary>
	void Update()
	{
		int countOfSpins = Main.Instance.PlayerInfo.stats.GetMysteryBoxSpinCount(_boxName);
		// Spin sets Spinning before its first yield, so a later Update in the same run does not
		// start it again.
		if(countOfSpins > 0 && _state == MysteryBoxPopup.State.Idle)
		{
			StopAllCoroutines();
			HdDebug.Log(" MysteryBox : Spinning the box : Current Count : "+countOfSpins.ToString());
			StartCoroutine(Spin());
		}

		if ( _mysteryBoxItems.Count > 0 )
		{
			for ( int i = 0; i < _mysteryBoxItems.Count; i++ )
			{
				Vector3 pos = _mysteryBoxItems[i].transform.localPosition;
				// Distance from the panel centre in local units: the item's x plus the drag
				// panel's scroll offset.
				float distfromCenter = Mathf.Abs(pos.x+_dragPanel.transform.localPosition.x);
				float scaleMin      = 1.3f;
				// scaleMin and scaleMax are both 1.3, so every branch below yields 1.3. The
				// 100–1000 interpolation matters only if the two differ.
				if(Screen.height/Screen.dpi > 2.7f)
				{
					scaleMin = 1.3f;
				}
				float scaleMax      = 1.3f;
				float distanceMin   = 100.0f;
				float distanceMax   = 1000.0f;
				
				float scaleAmount   = scaleMin;
				
				if(distfromCenter > distanceMax) // set min scale below dist max
				{
					scaleAmount = scaleMax;
				}
				else if(distfromCenter > distanceMin)
				{
					float pcnt = 1.0f-((distfromCenter - distanceMin) / (distanceMax-distanceMin));
					scaleAmount       = scaleMax + pcnt*(scaleMin - scaleMax);	
				}
				
				_mysteryBoxItems[i].transform.SetScaleX(scaleAmount);
				_mysteryBoxItems[i].transform.SetScaleY(scaleAmount);
				
				// Alpha falls linearly from 1 at distance 75 to 0 at 350. For example, 212.5 gives
				// 0.5, and distances under 75 give values above 1.
				float minAlphaTitle = 75.0f;
				float maxAlphaTitle = 350.0f;
				
				float alpha = 1.0f;
				if(distfromCenter > maxAlphaTitle)
				{
					alpha = 0;
				}
				else
				{
					float pcnt = 1.0f-((distfromCenter - minAlphaTitle) / (maxAlphaTitle-minAlphaTitle));
					alpha = pcnt;
					// The title shows whichever in-range item comes last in the loop, with that
					// item's alpha.
					_title.text = _mysteryBoxItems[i].ItemTitle;
					_title.alpha = alpha;
				}
				
			}
		}
	}
	
	/// <summary>
	/// Must run after Awake, because it uses the button and label fields. Each button shows its HC
	/// price, or its RP price when the HC price is 0 or less.
	/// </summary>
	public void Init( string boxName, string popupTitle, string popupDescription, int priceRP, int price5xRP, int price10xRP, int priceHC, int price5xHC, int price10xHC  )
	{
		// Set first, because FreeSpinsLeft and FillItems both read _boxName.
		_boxName = boxName;
		_title.text = string.Empty;
		if(FreeSpinsLeft > 0)
		{
			freeSpinButton.gameObject.SetActive(true);
			_spinOnceButton.gameObject.SetActive(false);
			freeSpinButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_free_spin"),string.Format("x{0}",FreeSpinsLeft));
		}
		FillItems();
		
		_spinOncePriceHC = priceHC;
		_spinFiveTimesPriceHC = price5xHC;
		_spinTenTimesPriceHC = price10xHC;
		
		_spinOncePriceRP = priceRP;
		_spinFiveTimesPriceRP = price5xRP;
		_spinTenTimesPriceRP = price10xRP;
		
		_spinOnceButton.SetText( 
			Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_mysterybox_button_spin", 1), 
		 	_spinOncePriceHC <= 0 ? UIUtil.FormatRpCurrencyString(_spinOncePriceRP, true) : UIUtil.FormatHcCurrencyString(_spinOncePriceHC, true));
		 	
		_spinFiveTimesButton.SetText( 
			Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_mysterybox_button_spin", 5), 
		 	_spinFiveTimesPriceHC <= 0 ? UIUtil.FormatRpCurrencyString(_spinFiveTimesPriceRP, true) : UIUtil.FormatHcCurrencyString(_spinFiveTimesPriceHC, true) );

		if (_spinTenTimesButton != null) 
		{
			_spinTenTimesButton.SetText( 
				Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_mysterybox_button_spin", 10), 
				_spinTenTimesPriceHC <= 0 ? UIUtil.FormatRpCurrencyString(_spinTenTimesPriceRP, true) : UIUtil.FormatHcCurrencyString(_spinTenTimesPriceHC, true));
		}

		string _costColors = string.Empty;
		if(priceHC > 0)
		{
			_costColors = UIUtil.ToNGUIString(UIUtil.RpColor)+UIUtil.RpSymbol+UIUtil.ToNGUIString(Color.white);
		}
		else
		{
			_costColors = UIUtil.ToNGUIString(UIUtil.ScColor)+UIUtil.ScSymbol+UIUtil.ToNGUIString(Color.white);
			_costColors += ", ";
			_costColors += UIUtil.ToNGUIString(UIUtil.HcColor)+UIUtil.HcSymbol+UIUtil.ToNGUIString(Color.white);
		}
		
		_label.text = popupDescription;

		// Started by name, so the string must match the ResetPosition method name.
		StartCoroutine("ResetPosition");
		
	}

	/// <summary>
	/// Waits a frame for the new items to lay out. It then scrolls the panel back by its current x
	/// offset and sets the clip range's second component to 0, keeping the other three.
	/// </summary>
	IEnumerator ResetPosition()
	{
		yield return new WaitForEndOfFrame ();

		if (_dragPanel != null)
		{
			_dragPanel.MoveRelative( new Vector3( -_dragPanel.transform.localPosition.x, 0, 0 ) );
		}
		
		UIPanel dragUIPanel = _dragPanel.GetComponent<UIPanel>();
		if(dragUIPanel != null)
		{
			Vector4 clippingRange = dragUIPanel.clipRange;
			dragUIPanel.clipRange = new Vector4(clippingRange.x, 0, clippingRange.z, clippingRange.w);
		}
	}
	
	/// <summary>
	/// Finds the first strip entry whose item matches and scrolls to it. Unknown items do nothing.
	/// The coroutine runs on Main.Instance, so this popup's StopAllCoroutines calls do not stop it.
	/// </summary>
	public void SpinToItem(string item)
	{
		var quiz = _mysteryBoxItems.Find( obj => obj.itemData.item == item );
		if ( quiz != null )
		{
			StopAllCoroutines();
			var id = quiz.itemData.id;
			Main.Instance.StartCoroutine(SpinToBoxItem(id));
		}
	}
	
	/// <summary>
	/// Records the win when it completes the weapon. For example, 10 parts, 7 collected and an
	/// amount of 3 gives LeftOver 0.
	/// </summary>
	void AddWeaponPartRewarditem(BoxData winningItemData)
	{
		if(Main.Instance.Data.weapons.ContainsKey(winningItemData.item))
		{
			WeaponData weaponWinningItem = Main.Instance.Data.weapons[winningItemData.item];
			int PartsCollected = Main.Instance.PlayerInfo.weapons.GetWeaponPartsCollected(winningItemData.item);
			
			int LeftOver = weaponWinningItem.weaponParts - (PartsCollected + winningItemData.amount);
			
			if(LeftOver <= 0)
			{
					WeaponPartReceived = winningItemData;
			}
		}
		
	}
	/// <summary>
	/// Only non-numeric entries that resolve to a WeaponShopItem open a RewardPopup. Its craft
	/// button opens the shop on that weapon.
	/// </summary>
	void ShowWeaponPartRewardPopup()
	{
		if(WeaponPartReceived != null)
		{
			BoxData _weaponPartData = WeaponPartReceived;
			if(!BoxData.numerics.Contains(_weaponPartData.item))
			{
					var item = Main.Instance.ShopData.GetStoreItem(_weaponPartData.GetItem());
					if( item is WeaponShopItem)
					{
						WeaponShopItem weaponItem = item as WeaponShopItem;
					
				 
						var rewardPopup = RewardPopup.Open();
						rewardPopup.OnItemPartAquired(weaponItem, _weaponPartData.amount);
						rewardPopup.SetCraftButtonAction( () => { 
							Main.Instance.Nui.OpenShopScreenAndSelectItem( weaponItem.GetShopGroup().GroupId, weaponItem.id, Main.Instance.Nui.OpenShopScreenPacks ); 
						} );
					}
			 
			}
		}
	}
	
	/// <summary>
	/// A scroll-only spin starting at speed 20. It does not touch _state, spin counts or rewards;
	/// it only moves the strip to the target and restores the buttons.
	/// </summary>
	IEnumerator SpinToBoxItem(string itemId)
	{
		yield return new WaitForEndOfFrame();

		if (_dragPanel != null)
		{
			_dragPanel.MoveRelative( new Vector3( -_dragPanel.transform.localPosition.x, 0, 0 ) );
		}
		
		UIPanel dragUIPanel = _dragPanel.GetComponent<UIPanel>();
		if(dragUIPanel != null)
		{
			Vector4 clippingRange = dragUIPanel.clipRange;
			dragUIPanel.clipRange = new Vector4(clippingRange.x, 0, clippingRange.z, clippingRange.w);
		}
		
		HdDebug.Log(" MysteryBox : SpinToBoxItem: "+itemId);
		
		_spinOnceButton.gameObject.SetActive(false);
		_spinFiveTimesButton.gameObject.SetActive(false);
		if (_spinTenTimesButton != null)
			_spinTenTimesButton.gameObject.SetActive(false);
		_dragInput.enabled = false;
		freeSpinButton.gameObject.SetActive(false);

		float _spinVelocity = 20.0f;
		float minTimer = 1f;
		var waitForEndOfFrame = new WaitForEndOfFrame();
		
		bool _canSlowingDown = false;
		int numGeneratedItems = _numMysteryBoxItems;
		float VelocityTreshold = 0.1f;
		// Lower device tiers use a higher stop threshold: 0.1 on high, 1 on mid and 2 otherwise.
		if(Singleton<HdPlatform>.Instance.IsHighGeneration())
			VelocityTreshold = 0.1f;
		else if(Singleton<HdPlatform>.Instance.IsMidGeneration())
			VelocityTreshold = 1f;
		else
			VelocityTreshold = 2f;
		
		while( _spinVelocity > 0 || numGeneratedItems < _numMysteryBoxItems)
		{
			// Looked up every frame, because recycling shifts list indices.
			int targetItemPos = GetItemIndex(itemId);
			
			if(!_canSlowingDown )
			{
				minTimer -= Time.deltaTime;
				// Slowdown starts after 1 s, or earlier when the target is at the last index.
				if(targetItemPos == _numMysteryBoxItems - 1 || minTimer< 0f)
				{
					_canSlowingDown = true;
				}
					
			}
			
			if(_canSlowingDown)
			{
				Vector3 upperArrow = _upperArrow.transform.position;
				Vector3 mysteryBoxItem = _mysteryBoxItems[targetItemPos].transform.position;
				
				float _delta = upperArrow.x - mysteryBoxItem.x;
				
				if( _delta < 0 ) // The animation isn't tied to time, but on seperate movements. Therefore a slowing factor is used here ... <= issue: animations depend on frame/second
				{
					
					float _deltaAbs = Mathf.Abs(_delta);
					float _factor = Mathf.Clamp01( _deltaAbs/3 );
					float _cap = Mathf.Lerp( 0, 7, _factor );
					_spinVelocity = Mathf.Min( _spinVelocity, _cap );
	
					// A higher threshold ends the slowdown sooner, trading stop accuracy for fewer
					// frames.
					if( _spinVelocity <= VelocityTreshold)
					{
						_spinVelocity = 0;
						if( GetItemIndex(itemId) == _numMysteryBoxItems / 2 )
							break;
						 
					}
					
				}

			}

			foreach( MysteryBoxItem item in _mysteryBoxItems )
				item.transform.position -= Vector3.right * _spinVelocity * Time.deltaTime;
	 
			// Same left-edge recycling as Spin, but it does not replay the spin sound.
			for( int i = 0; i < _mysteryBoxItems.Count; i++)
			{
				if( _mysteryBoxItems[0].transform.localPosition.x < -1 * ( _numMysteryBoxItems/2 ) * MysteryBoxItemOffset)
				{
					BoxData containedData = _mysteryBoxItems[0].itemData;
					Destroy( _mysteryBoxItems[0].gameObject );
					_mysteryBoxItems.RemoveAt( 0 );

					AddMysteryBoxItem( containedData, false );
					numGeneratedItems++;
				}
				else
					break;
			}
			
			CorrectDragInput();
			yield return waitForEndOfFrame;
		}

		_spinOnceButton.gameObject.SetActive(true);
		_spinFiveTimesButton.gameObject.SetActive(true);
		if (_spinTenTimesButton != null)
			_spinTenTimesButton.gameObject.SetActive(true);
		// When free spins remain, the free-spin button replaces the single-spin button.
		if(FreeSpinsLeft > 0)
		{
			freeSpinButton.gameObject.SetActive(true);
			_spinOnceButton.gameObject.SetActive(false);
			freeSpinButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_free_spin"),string.Format("x{0}",FreeSpinsLeft));
		}
		_dragInput.enabled = true;
	}
	
	public enum State
    {
		Idle,
		Spinning,
		Stopped
	}
}
