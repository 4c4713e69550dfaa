/*
 * Collects one mission's combat and consumable counts from game events and can add another
 * instance's counts into its own. OnMissionStarted subscribes private handlers to the shared
 * Events delegates and starts a game-time stopwatch. The handlers bump plain int fields and
 * XmlDictionary counters keyed by weapon name, consumable id, enemy id or damage type, and they
 * re-raise spawn and kill events to listeners added here. OnMissionExit unsubscribes, removes
 * every onKill listener registered through RegisterOnKill, and stops the timer. Merge sums
 * matching public fields by reflection.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MissionStatistics
{
	public int scansUsed = 0;
	public int weakSpotHits = 0;
	public int informantKills = 0;
	public int robotsKilled = 0;
	public int robotsDismembered = 0;
	public int headShots = 0;
	public int pointShootingKills = 0;
	public int killsByDrone = 0;
	public int enemiesKilledByExplosion = 0;
	public int empsUsed = 0;
	public int grenadesUsed = 0;
	public int medkitsUsed = 0;
	public int rocketsUsed = 0;
	public int numberOfHits = 0;
	public int numberOfMeleeWalkersKilled = 0;

	public int genericFighterskilled { get; set; }
	public int squadMateskilled { get; set; }
	public int hostagesKilled { get; set; }

	/// <summary>
	/// The stopwatch runs in game time between OnMissionStarted and OnMissionExit.
	/// </summary>
	public float missionTime { get { return _missionTimer.time; } }

	public int totalEnemyKills
	{
		get { return numEnemyKills.Values.Sum(); }
	}

	public int totalEnemyHits
	{
		get { return numEnemyHits.Values.Sum(); }
	}

	public int totalShots
	{
		get { return numWeaponShots.Values.Sum(); }
	}

	public float accuracy
	{
		get
		{
			if( totalShots == 0 ) return 0.0f;
			// Reading accuracy clamps numberOfHits to totalShots as a side effect, keeping the
			// ratio within 0..1: 12 hits over 10 shots sets numberOfHits to 10 and returns 1.
			if( numberOfHits > totalShots ) numberOfHits = totalShots;
			return (float)numberOfHits / totalShots;
		}
	}

	public float totalDamageDone
	{
		get { return weaponDamage.Values.Sum(); }
	}

	public int totalSecondaryWeaponkills
	{
		get { return secondaryWeaponKills.Values.Sum(); }
	}

	public XmlDictionary<string, int> numWeaponShots = new XmlDictionary<string, int>();
	public XmlDictionary<string, float> weaponDamage = new XmlDictionary<string, float>();
	public XmlDictionary<string, int> numConsumablesUsed = new XmlDictionary<string, int>();
	/// <summary>
	/// Both maps are keyed by (victim, weapon name) pairs. Hits use victim.GetName() while kills
	/// use victim.data.id, and kills by a non-player damager use an empty weapon name.
	/// </summary>
	public XmlDictionary<KeyValuePair<string, string>, int> numEnemyHits = new XmlDictionary<KeyValuePair<string, string>, int>();
	public XmlDictionary<KeyValuePair<string, string>, int> numEnemyKills = new XmlDictionary<KeyValuePair<string, string>, int>();
	public XmlDictionary<string, float> playerDamage = new XmlDictionary<string, float>();
	public XmlDictionary<string, int> secondaryWeaponKills = new XmlDictionary<string, int>();

	//event fired every time a character kill something
	public event System.Action<Character, Character, DamageInfo> onKill = ( a, b, c ) => {};

	//event fired when a character is Awake
	public event System.Action<Character> onSpawn = (a) => {};

	//event fired when a destructible is Awake
	public event System.Action<Destructible> onSpawnDestructible = (a) => {};

	private StopwatchTimer _missionTimer = new StopwatchTimer( StopwatchTimer.TimeType.GameTime );

	/// <summary>
	/// Lets Subscribe ignore a repeated start or exit instead of adding or removing handlers twice.
	/// </summary>
	private bool _subscribed = false;

	/// <summary>
	/// Mirrors what RegisterOnKill added to onKill, so OnMissionExit can remove each listener.
	/// </summary>
	private List<System.Action<Character, Character, DamageInfo>> _onKillSubscriptions = new List<System.Action<Character, Character, DamageInfo>>();

	public void OnMissionStarted()
	{
		Subscribe( true );

		_missionTimer.Start();
	}

	public void OnMissionExit()
	{
		Subscribe( false );

		if( _onKillSubscriptions.Count > 0 )
		{
			System.Action<Character, Character, DamageInfo> sub = null;
			// Walks backwards because RegisterOnKill(false) removes entries from this same list.
			for( int i = _onKillSubscriptions.Count - 1; i >= 0; i-- )
			{
				sub = _onKillSubscriptions[i];
				if( sub != null )
				{
					RegisterOnKill( sub, false );
					sub = null;
				}
			}
		}

		// Only these two counters are reset here; all other counts survive exit.
		robotsDismembered = 0;
		headShots = 0;
		_missionTimer.Stop();
	}

	private void Subscribe( bool subscribe )
	{
		if( _subscribed == subscribe ) return;

		Events events = Main.Instance.Events;

		// Fields are passed by ref so += and -= change the Events field itself. Delegates are
		// immutable, so a by-value parameter would only change a local copy.
		Subscribe<Character, Weapon>( ref events.onWeaponShot, OnWeaponShot, subscribe );
		Subscribe<Character, Consumable>( ref events.onConsumed, OnConsumableUsed, subscribe );
		Subscribe<Character, Character, DamageInfo>( ref events.onDamage, OnDamage, subscribe );
		Subscribe<Character, Character, DamageInfo>( ref events.onKill, OnKill, subscribe );
		Subscribe<Character>( ref events.onSpawn, OnSpawn, subscribe );
		Subscribe<Destructible>( ref events.onSpawnDestructible, OnSpawnDestructible, subscribe );
		Subscribe<float>( ref events.onScanModeStarted, OnScanModeStarted, subscribe );
		Subscribe<float>( ref events.onScanModeStopped, OnScanModeStopped, subscribe );

		_subscribed = subscribe;
	}

	private void Subscribe<T1>( ref System.Action<T1> a, System.Action<T1> b, bool subscribe )
	{
		if( subscribe ) a += b;
		else a -= b;
	}

	private void Subscribe<T1, T2>( ref System.Action<T1, T2> a, System.Action<T1, T2> b, bool subscribe )
	{
		if( subscribe ) a += b;
		else a -= b;
	}

	private void Subscribe<T1, T2, T3>( ref System.Action<T1, T2, T3> a, System.Action<T1, T2, T3> b, bool subscribe )
	{
		if( subscribe ) a += b;
		else a -= b;
	}

	/// <summary>
	/// Null is ignored. Registering one function twice adds it twice to both the list and the
	/// event, and each false call removes one copy.
	/// </summary>
	public void RegisterOnKill( System.Action<Character, Character, DamageInfo> func, bool shouldRegister )
	{
		if( func == null )
			return;

		if( shouldRegister )
		{
			_onKillSubscriptions.Add( func );
			this.onKill += func;
		}
		else
		{
			this.onKill -= func;
			_onKillSubscriptions.Remove( func );
		}
	}

	private void OnWeaponShot( Character source, Weapon weapon )
	{
		// Only shots and consumables used by the player are counted.
		if( source is Player )
		{
			Add( numWeaponShots, weapon.name, 1 );
		}
	}

	private void OnConsumableUsed( Character source, Consumable consumable )
	{
		if( source is Player )
		{
			Add( numConsumablesUsed, consumable.id, 1 );
		}
	}

	private void OnDamage( Character damager, Character victim, DamageInfo damage )
	{
		if( damager is Player )
		{
			// Damage is credited to the weapon currently equipped, and numberOfHits counts each
			// player damage event.
			Weapon weapon = (damager as Player).inventory.weapon;

			Add( weaponDamage, weapon.name, damage.actualDamage );
			Add( numEnemyHits, victim.GetName(), weapon.name, 1 );
			++numberOfHits;

			//Add weakspot tracking
			if( victim is Bot && damage is HitInfo )
			{
				Bot bot = victim as Bot;

				// A weak-spot hit needs a scanned bot, a HitInfo with a hit object, and that
				// object's Rigidbody (or the first one in its children) being the bot's weak spot.
				if( bot.IsScanned() )
				{
					HitInfo hitInfo = damage as HitInfo;
					if( hitInfo.hitObject )
					{
						Rigidbody rbody = hitInfo.hitObject.GetComponent<Rigidbody>();
						rbody = rbody ? rbody : hitInfo.hitObject.GetComponentInChildren<Rigidbody>();
						if( rbody && rbody == bot.GetWeakSpot() ) 
							++this.weakSpotHits;
					}
				}
			}
		}

		if( victim is Player )
		{
			string key = damage.type.ToString();
			// Damage taken by the player is summed per damage type name; GetMaxDamager reads these
			// totals.
			playerDamage[key] = playerDamage.ContainsKey( key ) ? playerDamage[key] + damage.actualDamage : damage.actualDamage;
		}
	}

	//Returns the type of damage that hurt the player the most
	public string GetMaxDamager()
	{
		// The comparison is strictly greater, so a tie keeps the first key met. An empty map, or
		// one with no positive total, returns none.
		string m = "none";
		float maxDamage = 0.0f;
		List<string> keys = playerDamage.Keys.ToList();
		for( int i = 0; i < keys.Count; ++i )
		{
			if( playerDamage[keys[i]] > maxDamage )
			{
				m = keys[i];
				maxDamage = playerDamage[keys[i]];
			}
		}
		return m;
	}

	private void OnSpawn( Character character )
	{
		onSpawn( character );
	}

	private void OnSpawnDestructible( Destructible destructible )
	{
		onSpawnDestructible( destructible );
	}

	private void OnKill( Character damager, Character victim, DamageInfo damage )
	{
		if( victim.IsEnemy() )
		{
			// SpiderBomb enemies count as kills only when the damage has a source.
			if( victim.data.type != "SpiderBomb" || ( victim.data.type == "SpiderBomb" && damage.source != null ) )
			{
				string wep = damager is Player ? ( damager as Player ).inventory.weapon.name : string.Empty;
				Add( numEnemyKills, victim.data.id, wep, 1 );

				Bot bot = victim as Bot;
				if( bot != null && bot.mIsMovingMelee ) {
					numberOfMeleeWalkersKilled++;
				}

				// A secondary-weapon kill is tallied per enemy id and is never counted as an
				// explosion kill, even when its damage type is Explosion.
				if( damage.firingWeapon != null && damage.firingWeapon.isSecondary )
				{
					if( secondaryWeaponKills.ContainsKey( victim.data.id ) )
						secondaryWeaponKills[victim.data.id] = secondaryWeaponKills[victim.data.id] + 1;
					else
						secondaryWeaponKills.Add( victim.data.id, 1 );
				}
				else
				{
					if( damage.type == DamageInfo.Type.Explosion )
					{
						enemiesKilledByExplosion++;
					}
				}
			}

			// Point-shooting, drone and leaderboard counts cover every enemy kill, including
			// SpiderBomb kills skipped above.
			if( damager is Player && ( damager as Player ).isPointShooting )
			{
				pointShootingKills++;
			}

			if( damager is Drone )
			{
				killsByDrone++;
			}

			//Increment the total kills submitted to the leaderboards
			int totalKills = PlayerPrefs.GetInt( "numkills" );
			// The running total is kept in PlayerPrefs, so it carries across missions and
			// sessions. A missing key reads as 0, so the first kill stores 1.
			totalKills++;
			PlayerPrefs.SetInt( "numkills", totalKills );

            // The same total goes to one of two leaderboard services, chosen by the build type.
            if (AJavaTools.Properties.IsBuildAmazon())
            {
                Zenmetor.Plugins.ASocial.Amazon.SubmitScore("num_kills", totalKills);
            }
            else
            {
                Zenmetor.Plugins.ASocial.PlayGameServices.SubmitScore("num_kills", totalKills);
            }
		}

		//Track fighters killed
		if( victim is GenericFighter )
		{
			// Fighter and hostage tallies apply whether or not IsEnemy held.
			GenericFighter v = victim as GenericFighter;
			if( v.FighterType == GenericFighterData.eType.Regular )
			{
				genericFighterskilled++;
			}
			else if( v.FighterType == GenericFighterData.eType.Squadmate )
			{
				squadMateskilled++;
			}
		}
		else if( victim is Hostage )
		{
			hostagesKilled++;
		}

		// Listeners receive every kill, not only enemy kills.
		onKill( damager, victim, damage );
	}

	public int GetEnemyKillsByType( string enemyID )
	{
		int total = 0;

		// Any returns the total across all entries. Any other id sums over all weapons: 2 kills
		// with weapon A and 3 with weapon B give 5.
		if( enemyID == "Any" )
		{
			return totalEnemyKills;
		}

		List<KeyValuePair<string, string>> keys = numEnemyKills.Keys.ToList();
		for( int i = 0; i < keys.Count; ++i )
		{
			KeyValuePair<string, string> key = keys[i];
			if( key.Key == enemyID )
			{
				total += numEnemyKills[key];
			}
		}

		return total;
	}

	public int GetSecondaryKillsByType( string enemyID )
	{
		if( secondaryWeaponKills.ContainsKey( enemyID ) )
			return secondaryWeaponKills[enemyID];

		return 0;
	}

	private void OnScanModeStarted( float realTimeSinceStartup )
	{
	}

	private void OnScanModeStopped( float realTimeSinceStartup )
	{
		scansUsed++;
	}

	private void Add<TKey1, Tkey2>( XmlDictionary<KeyValuePair<TKey1, Tkey2>, float> dict, TKey1 key1, Tkey2 key2, float val )
	{
		// The pair overloads build the composite key and then accumulate like the single-key ones:
		// a missing key takes val, and an existing key adds it.
		KeyValuePair<TKey1, Tkey2> key = new KeyValuePair<TKey1, Tkey2>( key1, key2 );
		dict[key] = !dict.ContainsKey( key ) ? val : dict[key] + val;
	}

	private void Add<TKey1, Tkey2>( XmlDictionary<KeyValuePair<TKey1, Tkey2>, int> dict, TKey1 key1, Tkey2 key2, int val )
	{
		KeyValuePair<TKey1, Tkey2> key = new KeyValuePair<TKey1, Tkey2>( key1, key2 );
		dict[key] = !dict.ContainsKey( key ) ? val : dict[key] + val;
	}

	private void Add<TKey>( XmlDictionary<TKey, float> dict, TKey key, float val )
	{
		dict[key] = !dict.ContainsKey( key ) ? val : dict[key] + val;
	}

	private void Add<TKey>( XmlDictionary<TKey, int> dict, TKey key, int val )
	{
		dict[key] = !dict.ContainsKey( key ) ? val : dict[key] + val;
	}

	private void Add<TKey>( XmlDictionary<TKey, int> dict, XmlDictionary<TKey, int> src )
	{
		// Adds each entry of src into dict, creating missing keys. Both dictionaries must be
		// non-null.
		foreach( var v in src )
		{
			Add( dict, v.Key, v.Value );
		}
	}

	private void Add<TKey>( XmlDictionary<TKey, float> dict, XmlDictionary<TKey, float> src )
	{
		foreach( var v in src )
		{
			Add( dict, v.Key, v.Value );
		}
	}

	public void Merge( MissionStatistics otherStats )
	{
		// GetFields with no flags returns public fields only, so properties such as the fighter,
		// squad-mate and hostage counts, the timer and the events' private backing fields are not
		// merged. Because the reflected type is MissionStatistics, a subclass instance merges only
		// these inherited fields.
		System.Reflection.FieldInfo[] fields = typeof( MissionStatistics ).GetFields();

		foreach( var field in fields )
		{
			// Each field is tried as a dictionary keyed by string, then by a string pair; plain
			// float and int fields are summed; any other field is left untouched.
			if( MergeDict<string>( field, otherStats ) ) continue;
			if( MergeDict<KeyValuePair<string, string>>( field, otherStats ) ) continue;

			if( field.FieldType == typeof(float ) ) field.SetValue( this, (float)field.GetValue( this ) + (float)field.GetValue( otherStats ) );
			else if( field.FieldType == typeof( int ) ) field.SetValue( this, (int)field.GetValue( this ) + (int)field.GetValue( otherStats ) );
		}
	}

	private bool MergeDict<TKey>( System.Reflection.FieldInfo field, MissionStatistics otherStats )
	{
		if( field.FieldType == typeof( XmlDictionary<TKey, float> ) )
		{
			Add( field.GetValue( this ) as XmlDictionary<TKey, float>, field.GetValue( otherStats ) as XmlDictionary<TKey, float> );
			return true;
		}

		if( field.FieldType == typeof( XmlDictionary<TKey, int> ) )
		{
			Add( field.GetValue( this ) as XmlDictionary<TKey, int>, field.GetValue( otherStats ) as XmlDictionary<TKey, int> );
			return true;
		}

		return false;
	}
}
