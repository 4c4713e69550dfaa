/*
 * Holds the shop catalogue, which is built from XML config files that BundleManager loads
 * asynchronously. Each parse callback adds its rows to a per-type dictionary and to the combined
 * mAllItems, keyed by id. Group rows are collected into StoreConfigGroup objects keyed by groupId.
 * PostLoad runs once the parses have finished: it sorts each group by order, validates the shop
 * data, links every group row to its item, and applies today's sale entries. RefreshSaleItemsList
 * moves the sale schedule forward in whole cycles and keeps the entries whose showcase window
 * contains the current time. StoreConfigGroupItem decides tier visibility, and TimeRange is a
 * start-plus-span interval helper.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

public class StoreConfig
{
	/// <summary>
	/// Holds every parsed item from every file, keyed by id. Each parser uses Add, so an id that
	/// repeats, even across two files, throws ArgumentException.
	/// </summary>
	Dictionary<string, StoreConfigItem> mAllItems;
	Dictionary<string, StoreConfigGroup> mAllGroups;
	Dictionary<string, WeaponShopItem> mAllWeaponItems;
	Dictionary<string, HelmetShopItem> mAllHelmetItems;
	Dictionary<string, CollectableShopItem> mAllCollectableItems;
	Dictionary<string, PackShopItem> mAllPackItems;
	Dictionary<string, CostumePackShopItem> mAllCostumePackItems;
	Dictionary<string, BoxShopItem> mBoxItems;
	Dictionary<string, CostumeShopItem> mAllCostumeItems;
	Dictionary<string, IAPShopItem> mAllIAPItems;
	/// <summary>
	/// Filled lazily by ShopConfigItemTypes and never cleared by Load.
	/// </summary>
	List<Type> mShopConfigItemTypes;
	/// <summary>
	/// Stays null until RefreshSaleItemsList finds sale data. While it is null, RefreshItemsOnSale
	/// makes no SetItemOnSale calls, so items keep whatever sale state they had.
	/// </summary>
	SaleItemData[] saleItemTodayData;
	
	public StoreConfig()
	{

		mAllItems = new Dictionary<string, StoreConfigItem>();

		mAllGroups = new Dictionary<string, StoreConfigGroup>();

		mAllWeaponItems = new Dictionary<string, WeaponShopItem>();
		mAllHelmetItems = new Dictionary<string, HelmetShopItem>();
		mAllPackItems = new Dictionary<string, PackShopItem>();
        mAllCostumePackItems = new Dictionary<string, CostumePackShopItem>();
		mBoxItems = new Dictionary<string, BoxShopItem>();
        mAllCostumeItems = new Dictionary<string, CostumeShopItem>();
		mAllIAPItems = new Dictionary<string, IAPShopItem>();
        mAllCollectableItems = new Dictionary<string, CollectableShopItem>();
	}
	
	public void Load() {		
		// Clearing first lets Load run again without duplicate-key exceptions from the Add calls
		// in the parsers.
		mAllItems.Clear();

		mAllGroups.Clear();

		mAllWeaponItems.Clear();
		mAllHelmetItems.Clear();
		mAllCostumePackItems.Clear();
		mAllPackItems.Clear();
		mBoxItems.Clear();
        mAllCostumeItems.Clear();
		mAllIAPItems.Clear();
        mAllCollectableItems.Clear();
		
		// The dictionaries have just been cleared, so this pass only reaches items whose callbacks
		// have already run. PostLoad applies the sale data again through RefreshItemsOnSale.
		RefreshSaleItemsList ();
		
		var bundle = BundleManager.Instance;
		// One callback per file. Consumable and ability rows go only into mAllItems, and no file
		// here fills a separate list for them.
		bundle.LoadTextAsync(HdUtils.GetConfigPath("WeaponItems.xml"), ParseWeaponItems, BundleJob.AssetType.Config);
		bundle.LoadTextAsync(HdUtils.GetConfigPath("HelmetItems.xml"), ParseHelmetItems, BundleJob.AssetType.Config);
        bundle.LoadTextAsync(HdUtils.GetConfigPath("CollectableItems.xml"), ParseCollectableItems, BundleJob.AssetType.Config);
		bundle.LoadTextAsync(HdUtils.GetConfigPath("ConsumableItems.xml"), ParseConsumables, BundleJob.AssetType.Config);
		bundle.LoadTextAsync(HdUtils.GetConfigPath("AbilityItems.xml"), ParseAbilityItems, BundleJob.AssetType.Config);
		bundle.LoadTextAsync(HdUtils.GetConfigPath("BoxItems.xml"), ParseBoxItems, BundleJob.AssetType.Config);
		bundle.LoadTextAsync(HdUtils.GetConfigPath("IAPItems.xml"), ParseIAPItems, BundleJob.AssetType.Config);
		bundle.LoadTextAsync(HdUtils.GetConfigPath("PackItems.xml"), ParsePackItems, BundleJob.AssetType.Config);
		bundle.LoadTextAsync(HdUtils.GetConfigPath("CostumePack.xml"), ParseCostumePack, BundleJob.AssetType.Config);
		bundle.LoadTextAsync(HdUtils.GetConfigPath("StoreGroup.xml"), ParseGroupItems, BundleJob.AssetType.Config);      
		bundle.LoadTextAsync(HdUtils.GetConfigPath("CostumeItems.xml"), ParseCostumeItems, BundleJob.AssetType.Config);          
	}

	/// <summary>
	/// The order matters: rows are sorted and validated before ReferenceGroupItems links them, and
	/// sale state is applied last. If items are still missing when linking runs, the assert fires
	/// and the row's item stays null.
	/// </summary>
	public void PostLoad ()
	{
		SortGroups ();
		Main.Instance.ShopData.CheckAndValidateData ();
		ReferenceGroupItems ();
		RefreshItemsOnSale ();
	}

	/// <summary>
	/// Covers weapons, packs, costume packs and boxes only. For each item it takes the first sale
	/// entry whose weaponId equals the item's key, or null if none matches, and passes it to
	/// SetItemOnSale, so items without an entry are cleared.
	/// </summary>
	void RefreshItemsOnSale ()
	{
		if (mAllWeaponItems.Count > 0) {
			foreach (var sWep in mAllWeaponItems) {
                SaleItemData newWeaponData = null;

                if(saleItemTodayData != null)
				{
					for (int i = 0; i < saleItemTodayData.Length; i++) {

						if (sWep.Key == saleItemTodayData [i].weaponId) {
							newWeaponData = saleItemTodayData [i];

							break;
						}
					}
					
					sWep.Value.SetItemOnSale (newWeaponData);
				}
			}
		}

		if (mAllPackItems.Count > 0) {

			foreach (var sPack in mAllPackItems) {

                SaleItemData newPackData = null;

				if(saleItemTodayData != null){

					for(int i=0; i<saleItemTodayData.Length; i++) {
						if(sPack.Key == saleItemTodayData[i].weaponId) {
							newPackData = saleItemTodayData[i];
							break;
						}
					}
					
					sPack.Value.SetItemOnSale(newPackData);
					
				}
			}
		}

        if (mAllCostumePackItems.Count > 0)
        {
            foreach (var sPack in mAllCostumePackItems)
            {

                SaleItemData newPackData = null;

                if (saleItemTodayData != null)
                {					
                    for (int i = 0; i < saleItemTodayData.Length; i++)
                    {                       
                        if (sPack.Key == saleItemTodayData[i].weaponId)
                        {
                            newPackData = saleItemTodayData[i];
                            break;
                        }
                    }

                    sPack.Value.SetItemOnSale(newPackData);

                }
            }
        }

		if (mBoxItems.Count > 0) {

			foreach (var sBox in mBoxItems) {
                SaleItemData newBoxItemData = null;

				if(saleItemTodayData != null){
					for(int i=0; i<saleItemTodayData.Length; i++) {

						if(sBox.Key == saleItemTodayData[i].weaponId) {
							// A matching box only receives the entry when its itemTypeOnSale is
							// non-empty; otherwise it gets null, just as if nothing had matched.
							if(!string.IsNullOrEmpty (sBox.Value.itemTypeOnSale)){
							newBoxItemData = saleItemTodayData[i];
							}
							break;
						}
					}
					sBox.Value.SetItemOnSale(newBoxItemData);
					
					
				}
			}
		}
	}

	public void ParseCostumeItems(object assetData, string filePath){

        // The returned dictionary's keys become the catalogue ids used by FindItemById and by
        // group linking.
        var halper = Data.LoadIntoDictionary<CostumeShopItem, CostumeShopItem>(assetData, filePath, "costume_item");
		foreach (var kvp in halper) {
			
			mAllCostumeItems.Add(kvp.Key, kvp.Value);
			mAllItems.Add(kvp.Key, kvp.Value);
		}
	}

	public void ParseWeaponItems(object assetData, string filePath){

        var halper = Data.LoadIntoDictionary<WeaponShopItem, WeaponShopItem>(assetData, filePath, "weapon_item");
		foreach (KeyValuePair<string, WeaponShopItem> kvp in halper) {
			
			mAllWeaponItems.Add(kvp.Key, kvp.Value);
			mAllItems.Add(kvp.Key, kvp.Value);
		}
	}

	public void ParseHelmetItems(object assetData, string filePath){
         
		var halper = Data.LoadIntoDictionary<HelmetShopItem, HelmetShopItem>(assetData, filePath, "helmet_item");
		foreach (KeyValuePair<string, HelmetShopItem> kvp in halper) {
 
			mAllHelmetItems.Add(kvp.Key, kvp.Value);
			mAllItems.Add(kvp.Key, kvp.Value);
		}
	}

    public void ParseCollectableItems(object assetData, string filePath)
    {

		var halper = Data.LoadIntoDictionary<CollectableShopItem, CollectableShopItem>(assetData, filePath, "collectable_item");
        foreach (KeyValuePair<string, CollectableShopItem> kvp in halper)
        {

            mAllCollectableItems.Add(kvp.Key, kvp.Value);
            mAllItems.Add(kvp.Key, kvp.Value);
        }
    }

	public void ParseConsumables(object assetData, string filePath){

        var halper = Data.LoadIntoDictionary<ConsumableShopItem, ConsumableShopItem>(assetData, filePath, "consumable_item");
		foreach (KeyValuePair<string, ConsumableShopItem> kvp in halper) {
			
			// Consumables are reachable only through mAllItems and the lists built from it.
			mAllItems.Add(kvp.Key, kvp.Value);
		}
	}

	public void ParseAbilityItems(object assetData, string filePath){

        var halper = Data.LoadIntoDictionary<AbilityShopItem, AbilityShopItem>(assetData, filePath, "ability_item");
		foreach (KeyValuePair<string, AbilityShopItem> kvp in halper) {
			
			mAllItems.Add(kvp.Key, kvp.Value);
		}
	}

	public void ParseBoxItems(object assetData, string filePath){

        var halper = Data.LoadIntoDictionary<BoxShopItem, BoxShopItem>(assetData, filePath, "box_item");
		foreach (KeyValuePair<string, BoxShopItem> kvp in halper) {
			
			mBoxItems.Add(kvp.Key, kvp.Value);
			mAllItems.Add(kvp.Key, kvp.Value);
		}
	}

	public void ParsePackItems(object assetData, string filePath){

        // Uses the same "PACK_item" row name as ParseCostumePack; the two files are told apart
        // only by the file each one is loaded from.
        var halper = Data.LoadIntoDictionary<PackShopItem, PackShopItem>(assetData, filePath, "PACK_item");
		foreach (KeyValuePair<string, PackShopItem> kvp in halper) {
			
			mAllPackItems.Add(kvp.Key, kvp.Value);
			mAllItems.Add(kvp.Key, kvp.Value);
		}
	}

	public void ParseCostumePack(object assetData, string filePath){
        var halper = Data.LoadIntoDictionary<CostumePackShopItem, CostumePackShopItem>(assetData, filePath, "PACK_item");
        foreach (KeyValuePair<string, CostumePackShopItem> kvp in halper) {			
            mAllCostumePackItems.Add(kvp.Key, kvp.Value);
			mAllItems.Add(kvp.Key, kvp.Value);
		}
	}

	public void ParseIAPItems(object assetData, string filePath){

        var halper = Data.LoadIntoDictionary<IAPShopItem, IAPShopItem>(assetData, filePath, "IAP_item");
		foreach (KeyValuePair<string, IAPShopItem> kvp in halper) {
			
			mAllIAPItems.Add(kvp.Key, kvp.Value);
			mAllItems.Add(kvp.Key, kvp.Value);
		}
	}

	/// <summary>
	/// Creates a group the first time its groupId appears, then appends the rows in file order.
	/// SortGroups reorders them later.
	/// </summary>
	public void ParseGroupItems(object assetData, string filePath) {
		var halper = Data.LoadIntoDictionary<StoreConfigGroupItem, StoreConfigGroupItem>(assetData, filePath, "group");
		foreach (var kvp in halper) {
			StoreConfigGroupItem itemObj = kvp.Value;			
			
			if(!mAllGroups.ContainsKey(itemObj.groupId)) {
				var group = new StoreConfigGroup(itemObj.groupId);				
				mAllGroups.Add(itemObj.groupId, group);
			}
			
			mAllGroups[itemObj.groupId].GroupList.Add(itemObj);
		}
	}
	
	/// <summary>
	/// Linear search that returns the first entry with a matching weaponId. It returns null when
	/// there is no match or when today's list has not been built yet.
	/// </summary>
	public SaleItemData GetSaleItemWithWeaponID(string weaponID) {

		if(saleItemTodayData != null)
		{

			for (int i = 0; i < saleItemTodayData.Length; i++) {
				
				if(weaponID == saleItemTodayData[i].weaponId)
				{

					return saleItemTodayData[i];
				}
			}
		}

		return null;
	}

	public void RefreshSaleItemsList ()
	{

		// The whole sale schedule is treated as one window, running from the earliest start to the
		// latest end over all entries.
		if (Main.Instance.Data.saleItemAllData != null && Main.Instance.Data.saleItemAllData.Values != null) {
			var now = Util.UnReliableUtcNow;
			var currentStartTime = DateTime.MaxValue;
			var currentEndTime = DateTime.MinValue;
			foreach (var saleItem in Main.Instance.Data.saleItemAllData.Values) {
				if (saleItem.StartSaleDate < currentStartTime) {
					currentStartTime = saleItem.StartSaleDate;
				}
				if (saleItem.EndSaleDate > currentEndTime) {
					currentEndTime = saleItem.EndSaleDate;
				}
			}
			
			// The schedule is moved only when now is past the window and the window has positive
			// length.
			if(now > currentEndTime && currentStartTime < currentEndTime) {
				var totalDateTime = currentEndTime - currentStartTime;
				var totalHours = Convert.ToInt64(totalDateTime.TotalHours);
				var definedHours = 24 * 7;  
				// Rounds the window up to the next multiple of 168 hours: 100 becomes 100 + 168 −
				// 100 = 168, and an exact multiple such as 168 still gains a full 168, giving 336.
				totalHours = totalHours + definedHours - totalHours % definedHours;
				var modDays = totalHours / 24;
				var modHours = totalHours % 24;
				var modDateTime = new TimeSpan(Convert.ToInt32(modDays), Convert.ToInt32(modHours), 0, 0);
				var refreshedDate = currentStartTime + modDateTime;
				var newNowTimeSpan = now - refreshedDate;
				var diffSeconds = Convert.ToInt64(newNowTimeSpan.TotalSeconds);
				var totalSeconds = totalHours * 3600;
				// Ceiling division by the cycle length. Example: start day 0, end day 3, cycle
				// 168h, refreshedDate day 7, now day 9 gives diff 172800s and (172800 + 604799) /
				// 604800 = 1. Everything then shifts 7 days and the window becomes day 7 to day
				// 10. With now on day 5, diff is negative and integer division gives 0, so nothing
				// moves.
				var frequency = (diffSeconds + (totalSeconds - 1)) / totalSeconds;
				var finalHours = totalHours*frequency;
				var finalModDateTime = new TimeSpan(Convert.ToInt32(finalHours/24), Convert.ToInt32(finalHours%24), 0, 0);
				foreach (var saleItem in Main.Instance.Data.saleItemAllData.Values) {
					// Changes the stored entries in place, so the shift persists in
					// Main.Instance.Data and later calls start from the shifted dates.
					saleItem.StartSaleDate += finalModDateTime;
					saleItem.EndSaleDate += finalModDateTime;
				}		
			}
			// Keeps non-null entries whose showcase window includes now; both ends are inclusive
			// because the ticks are compared with <= and >=.
			saleItemTodayData = Main.Instance.Data.saleItemAllData.Values.Where ((SaleItemData m) => m != null && m.StartSaleShowCaseDate.Ticks <= now.Ticks && m.EndSaleShowCaseDate.Ticks >= now.Ticks).ToArray ();
		
			
			RefreshItemsOnSale ();
		}

	}
	
	public void SetDefaultGroupOrder(){
	}
	
	/// <summary>
	/// Returns null for an unknown id instead of throwing.
	/// </summary>
	public StoreConfigItem FindItemById(string id) {
		if(mAllItems.ContainsKey(id)) {
			return (StoreConfigItem) mAllItems[id];
		}
		return null;
	}
	
	/// <summary>
	/// The dictionary indexer throws KeyNotFoundException for a groupId that no group row declared.
	/// </summary>
	public List<StoreConfigGroupItem> FindGroupItems(string groupId){
		return mAllGroups[groupId].GroupList;
	}
	
	/// <summary>
	/// Builds a new filtered list on every call, using the player's current story tier; an unknown
	/// groupId throws as in FindGroupItems.
	/// </summary>
	public List<StoreConfigGroupItem> FindVisibleGroupItems (string groupId)
	{
		return mAllGroups [groupId].VisibleGroupList;
	}

	
	/// <summary>
	/// MemberwiseClone copies only references, so the clone shares every dictionary and item with
	/// this instance, and changes through either one show in both.
	/// </summary>
	public StoreConfig Clone () {		
		return MemberwiseClone() as StoreConfig;
	}

	public void SortGroups() {		
		foreach(var group in mAllGroups) {
			group.Value.SortGroup();
		}
	}

	public void ReferenceGroupItems() {
		// Sets each row's item to the catalogue entry with its itemId, or to null after the assert
		// reports it missing.
		foreach (var elm in AllGroups) {
			if (elm.Value.GroupList != null) {
				foreach (var item in elm.Value.GroupList) {
					StoreConfigItem value = null;
					AllItems.TryGetValue(item.itemId, out value);
					HdDebug.Assert(value != null, string.Format("{0} is missing in XXXXXXItems.xml", item.itemId));
					item.item = value;
				}
			}
		}
	}

	public Dictionary<string, StoreConfigGroup> AllGroups {
		get {
			return mAllGroups;
		}
	}

	public Dictionary<string, StoreConfigItem> AllItems {
		get {
			return mAllItems;
		}
	}

	public List<StoreConfigItem> AllItemsList {
		get {
			// A fresh list on each call: callers may reorder it without touching the dictionary,
			// but the items themselves are shared.
			return mAllItems.Values.ToList ();
		}
	}

	public List<CostumePackShopItem> AllCostumePackItems {
		get {
			return mAllCostumePackItems.Values.ToList ();
		}
	}

	public List<HelmetShopItem> AllHelmetItems {
		get {
			return mAllHelmetItems.Values.ToList ();
		}
	}

	public Dictionary<string, BoxShopItem> AllBoxItems {
		get {
			return mBoxItems;
		}
	}

	public List<IAPShopItem> AllIAPItemsList {
		get {
			return mAllIAPItems.Values.ToList ();
		}
	}

	public List<PackShopItem> AllPackItemsList {
		get {
			return mAllPackItems.Values.ToList ();
		}
	}

	public List<CostumeShopItem> mAllCostumeItemsList {
		get {
			return mAllCostumeItems.Values.ToList ();
		}
	}

	public List<Type> ShopConfigItemTypes {
		get {
			// Built once and cached. It covers only the assembly that defines StoreConfigItem, and
			// IsSubclassOf leaves out StoreConfigItem itself.
			if (mShopConfigItemTypes == null) {
				mShopConfigItemTypes = new List<Type>();
				Assembly assm = Assembly.GetAssembly(typeof(StoreConfigItem));
				var types = assm.GetTypes ();
				foreach(var type in types) {
					if(type.IsSubclassOf(typeof(StoreConfigItem))) {
						mShopConfigItemTypes.Add(type);
					}
				}
			}
			return mShopConfigItemTypes;
		}
	}
}

/// <summary>
/// One store group: its rows in order, plus a tier-filtered view of them.
/// </summary>
public class StoreConfigGroup {
	string mGroupId;
	List<StoreConfigGroupItem> mGroupList;
	
	public StoreConfigGroup(string groupId){
		mGroupId = groupId;
		mGroupList = new List<StoreConfigGroupItem>();
	}
	
	public void SortGroup() {

				// List.Sort is not stable, so rows with equal order values may end up in any
				// relative order.
				mGroupList.Sort(
					delegate (StoreConfigGroupItem a, StoreConfigGroupItem b) {
						if(a.order < b.order)
							return -1;
						else if(a.order > b.order)
							return 1;
						else
							return 0;
					});

	}
	                        
	public List<StoreConfigGroupItem> VisibleGroupList {
		get {
			// The tier is read at call time, so the result follows the player's progress without
			// any cache.
			int currentTier = Main.Instance.PlayerInfo.missions.storyTier;
			return mGroupList.Where(m => m.VisibleForCurrentTier(currentTier)).ToList();
		}
	}

	public List<StoreConfigGroupItem> GroupList {
		get { return mGroupList; }
	}
	
	public string GroupId {
		get { return mGroupId; }
	}
}


public class StoreConfigGroupItem : BaseData {
	public string itemId;
	public string groupId;
	public int order;
	public bool visible;
	public int visibleFromTier;
	/// <summary>
	/// The upper bound when nothing overwrites it, which keeps such rows visible up to tier 1000.
	/// </summary>
	public int visibleTillTier = 1000;
	/// <summary>
	/// Assigned by StoreConfig.ReferenceGroupItems; it stays null until that runs or when the id is
	/// missing.
	/// </summary>
	public StoreConfigItem item;
	
	public StoreConfigGroupItem() {
		
	}

	//alot of things depends on visibility of this weapon. Do not change the functionality.
	public bool VisibleForCurrentTier( int currentTier ) {
		HdDebug.Assert(visibleTillTier >= visibleFromTier, "visibleTillTier has less value than visibleFromTier for : " + itemId);
		// Both tier bounds are inclusive. With from 2 and till 5, tiers 2 through 5 pass and tier
		// 6 fails; a row whose visible flag is false always fails.
		return visible && currentTier >= visibleFromTier && currentTier <= visibleTillTier;
	}

	//weapons here are those which are grayed out but we can set them visible from xml so it wont depend on their visibility check rather comes down to the fact that they are present in this tier or not.
	//	so where we need the presence of weapon after QAs marks this not required we can use this function to get the weapon whether visible=false or visible=true.
	public bool IsInCurrentTier( int currentTier ) {
		HdDebug.Assert(visibleTillTier >= visibleFromTier, "visibleTillTier has less value than visibleFromTier for : " + itemId);
		// The same inclusive tier range as VisibleForCurrentTier, but without the visible flag.
		return currentTier >= visibleFromTier && currentTier <= visibleTillTier;
	}
	
	public bool IsWeaponOwned() {
		// False when item is null or is not a weapon, because "is" is false for null, and the
		// ownership lookup is then skipped.
		return item is WeaponShopItem && Main.Instance.PlayerInfo.weapons.HasWeapon(item.id);
	}
}

public class StoreConfigItem : BaseShopItem {
	public float priceOfItem;
	public string Price2;
	public string slot;
	public string prefab;
	
	public StoreConfigItem() {
	}

	public override string GetShopPrefabPath () {
		return prefab;
	}

	/// <summary>
	/// Copies id and nameId only when they are non-empty, so blank source values leave dest's
	/// values unchanged; the base Override then handles the rest.
	/// </summary>
	public override void Override(StoreConfigItem dest) {
		if(!string.IsNullOrEmpty(id)) {
			dest.id = string.Copy(id);
		}
		if(!string.IsNullOrEmpty(nameId)) {
			dest.nameId = string.Copy(nameId);
		}
		base.Override(dest);
	}

	public override bool readyToShow {
		get {
			return true;
		}
	}
}


/// <summary>
/// An interval stored as a start plus a span. Contains and Intersects treat both ends as inclusive.
/// </summary>
public class TimeRange
{
	public DateTime start;
	public TimeSpan span;

	public TimeRange (DateTime start, TimeSpan span)
	{
		this.start = start;
		this.span = span;
	}

	public TimeRange (DateTime start, DateTime end)
	{
		
		// Reversed arguments are swapped, so the span is never negative: start 10:00 with end
		// 08:00 gives start 08:00 and span 2h.
		this.start = start <= end ? start : end;
		this.span = start <= end ? end - start : start - end;
	}

	public bool Contains (DateTime time)
	{
		return start <= time && start+span >= time;
	}

	public bool Intersects (TimeRange range)
	{
		// Ranges that only touch at an endpoint count as intersecting.
		return start + span >= range.start && start <= range.start + range.span;
	}

	public void Expand (TimeRange range)
	{
		// The end is computed before start is changed because it relies on the old start. The
		// result covers both ranges and any gap between them: [1,3] expanded by [5,6] becomes
		// [1,6].
		var end = start+span >range.start+range.span ? start+span : range.start+range.span;
		start = start < range.start ? start : range.start;
		span = end-start;
	}

}
