/*
 * Stores one enemy's tuning values as loaded from data and, once Process has run, exposes derived
 * views of them. Process parses the mods text into a dictionary of named parameter lists. It also
 * packs the per-body-part fields into arrays that share one index order. The mod queries and the
 * array properties therefore depend on Process having run first. Check verifies that each
 * low-detail model path exists in resources or bundles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class EnemyData : BaseData
{
    public string name;
    public string type;
    public int tier;
    public float speed;
    public float health;
    public float headHP;
    public float leftArmHP;
    public float rightArmHP;
    public float leftLegHP;
    public float rightLegHP;
    public float upperBodyHP;
    public float dps;
    public string weapons;
    public string model_low;
    public string model_high;
    public string breakable_head;
    public string breakable_arm_left;
    public string breakable_arm_right;
    public string breakable_leg_left;
    public string breakable_leg_right;
    public string breakable_upper_body;
    public float score;
    public string colors;
    public float recoverChance;
    public string mods;
    public float damageToCoversFactor;
    public float explosiveDamageToCoversFactor;
    public float tBeforeShoot;
    public float rBeforeShoot;
    public float tPreShoot;
    public float rPreShoot;
    public float tShoot;
    public float rShoot;
    public float tPostShoot;
    public float rPostShoot;
    public float tAfterShoot;
    public float rAfterShoot;
    public float tCovered;
    public float rCovered;
    public string uiName;
    public float turretRotationAngle;
    public float percentageTargetAsPlayer;
    public float percentageDamageToChangeTarget;
    public float percentageHealthToShootPlayer;
    public float walkSpeedMultiplier;
    public float meleeAttackDamage;
    public float explosionRadius;
    public float weakPointMod;

    public float headDismemberMod;
    public float leftArmDismemberMod;
    public float rightArmDismemberMod;
    public float leftLegDismemberMod;
    public float rightLegDismemberMod;
    public float upperBodyDismemberMod;

    protected Dictionary<string, List<string>> xmods;

    /// <summary>
    /// These four arrays stay null until Process runs.
    /// </summary>
    private string[] mAllBreakableObjects;
    private string[] mAllHODObjects;
    private float[] mAllDismemberMods;
    private float[] mAllDismemberHPs;

    public EnemyData()
    {
    }

    public override void Process()
    {
        // Turns the mods text into mod names mapped to their parameter strings; HasMod, GetParam
        // and the other mod queries read only this dictionary.
        this.xmods = Util.HumanModsToDictionary(this.mods);

        // Body-part index order is fixed and shared with the dismember arrays below: 0 head, 1
        // left arm, 2 right arm, 3 left leg, 4 right leg, 5 upper body.
        mAllBreakableObjects = new string[6];
        mAllBreakableObjects[0] = this.breakable_head;
        mAllBreakableObjects[1] = this.breakable_arm_left;
        mAllBreakableObjects[2] = this.breakable_arm_right;
        mAllBreakableObjects[3] = this.breakable_leg_left;
        mAllBreakableObjects[4] = this.breakable_leg_right;
        mAllBreakableObjects[5] = this.breakable_upper_body;

        // Index 0 holds the low-detail model and index 1 the high-detail one.
        mAllHODObjects = new string[2];
        mAllHODObjects[0] = this.model_low;
        mAllHODObjects[1] = this.model_high;

        mAllDismemberMods = new float[6];
        mAllDismemberMods[0] = this.headDismemberMod;
        mAllDismemberMods[1] = this.leftArmDismemberMod;
        mAllDismemberMods[2] = this.rightArmDismemberMod;
        mAllDismemberMods[3] = this.leftLegDismemberMod;
        mAllDismemberMods[4] = this.rightLegDismemberMod;
        mAllDismemberMods[5] = this.upperBodyDismemberMod;

        mAllDismemberHPs = new float[6];
        mAllDismemberHPs[0] = this.headHP;
        mAllDismemberHPs[1] = this.leftArmHP;
        mAllDismemberHPs[2] = this.rightArmHP;
        mAllDismemberHPs[3] = this.leftLegHP;
        mAllDismemberHPs[4] = this.rightLegHP;
        mAllDismemberHPs[5] = this.upperBodyHP;
    }

    public override void Check()
    {
        // model_low may list several paths, and each one is checked against the character bundle
        // folder.
        string[] array = Util.HumanListToList(this.model_low).ToArray<string>();
        foreach (string s in array)
        {
            this.CheckPathInResourcesOrBundles("Assets/Characters/Prefabs/Bundles", s);
        }
    }

    public static void CheckAll(IEnumerable<EnemyData> data)
    {
        IEnumerable<EnemyData> arg_15_0 = from e in data
                where Util.HumanListToDict(e.weapons).Keys.Where(w => w != string.Empty).Any(w => !Main.Instance.Data.weapons.Values.Any(ww => ww.type.ToString().ToLower() == w) && !Main.Instance.Data.weapons.Values.Any(ww => ww.id == w) ) == true
                select e;
    }

    public bool HasMod(string mod)
    {
        return this.xmods.Keys.Contains(mod);
    }

    public void RemoveMod(string mod)
    {
        // Removing a mod changes what HasMod and the parameter getters return for this instance
        // from then on.
        this.xmods.Remove(mod);
    }

    public bool HasParam(string mod, int index)
    {
        // A parameter exists only when the mod is present and the index is below its parameter
        // count; for a mod with two parameters, index 2 is missing.
        return this.HasMod(mod) && index < this.xmods[mod].Count;
    }

    public T GetParam<T>(string mod, int index, T @default)
    {
        if (this.HasParam(mod, index))
        {
            // Parameters are stored as strings and converted to T on each call.
            return Util.ConvertGeneric<T>(this.xmods[mod][index]);
        }
        return @default;
    }

    public T GetParam<T>(string mod, int index)
    {
        // Falls back to default(T), such as 0 for numbers or null for strings, when the parameter
        // is missing.
        return this.GetParam<T>(mod, index, default(T));
    }

    public void DoWithParam<T>(string mod, int index, Action<T> action)
    {
        if (HasParam( mod, index ))
        {
            // The action runs only when the parameter exists, so a missing one leaves the caller's
            // state unchanged.
            action( GetParam<T>( mod, index ) );
        }
    }

    public bool CanBeInformant()
    {
        // Enemies carrying a boss, sniper or robot mod are never informants.
        return !this.HasMod("boss") &&
            !this.HasMod("sniper") &&
            !this.HasMod("robot");
    }

    public String[] AllBreakableObjects
    {
        get
        {
            // Returns the array itself, so a caller that writes into it changes this enemy's data.
            return this.mAllBreakableObjects;
        }
    }

    public String[] AllLODObjects
    {
        get
        {
            return this.mAllHODObjects;
        }
    }

    public float[] AllDismemberMODs
    {
        get
        {
            return this.mAllDismemberMods;
        }
    }

    public float[] AllDismemberHPs
    {
        get
        {
            return this.mAllDismemberHPs;
        }
    }

    public CharacterData.eCharacterType CharacterType
    {
        get
        {
            CharacterData.eCharacterType type = CharacterData.eCharacterType.Any;
            // stringToEnum assigns type through its out parameter, so the value it writes is what
            // the property returns.
            HdUtils.stringToEnum<CharacterData.eCharacterType>( this.type, out type );
            return type;
        }
    }
}
