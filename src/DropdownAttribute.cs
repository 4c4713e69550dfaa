/*
 * Unity property attribute that fills a list of strings for an editor dropdown. The category is
 * chosen by the Type argument. Most categories read the dictionaries and file lists of
 * PreloaderForEditorWindow. Player states are found by reflection, and prisoner behaviours and
 * post effects come from fixed lists.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System;
using System.Linq;

public class DropdownAttribute : PropertyAttribute
{
    public enum Type
    {
        Enemies,
        PlayerStates,
        TurretType,
        Weapon,
        NPCs,
        BGM,
		AmbienceSound,
		MissionIds,
		Prisoners,
		PrisonerBehaviour,
		PostEffect
    }
	
    /// <summary>
    /// Entries is built once, when Unity constructs the attribute. The Enemies, Weapon, NPCs,
    /// MissionIds and Prisoners cases call Keys or Values on the preloader's dictionaries. Those
    /// dictionaries stay null until the preloader's load callbacks have run.
    /// </summary>
    public DropdownAttribute(Type type)
    {
        switch (type)
        {
            case Type.Enemies:
                Entries = Singleton<PreloaderForEditorWindow>.Instance.AllEnemies.Keys.ToList();
                // Adds pseudo-entries after the real enemy ids, so the ids keep dictionary order
                // and "Any" and "MiniTurret" come last.
                Entries.Add("Any");
                Entries.Add("MiniTurret");
                break;
            case Type.PlayerStates:
                Entries = GetPlayerStateNames();
                break;
            case Type.TurretType:
                Entries = new List<string>();
                // Takes the first three values of eAimType by casting 0, 1 and 2. Values added
                // beyond these do not appear.
                for (int i = 0; i < 3; i++)
                {
                    Entries.Add(((SpawnTurretData.eAimType)i).ToString());
                }
                break;
            case Type.Weapon:
                Singleton<PreloaderForEditorWindow>.Instance.LoadLocal();
                Entries = Singleton<PreloaderForEditorWindow>.Instance.AllWeaponData.Keys.ToList();
                // Puts "Any" first, ahead of every weapon id.
                Entries.Insert(0, "Any");
                break;
            case Type.NPCs:
                Entries = Singleton<PreloaderForEditorWindow>.Instance.AllNPCs.Keys.ToList();
                Entries.Add("None");
                break;
            case Type.BGM:
                // BGMList and AmbienceSoundList scan the disk on every read. The scan happens here
                // once, and the entries are fixed until the attribute is rebuilt.
                Entries = Singleton<PreloaderForEditorWindow>.Instance.BGMList;
                break;
			case Type.AmbienceSound:
				Entries = Singleton<PreloaderForEditorWindow>.Instance.AmbienceSoundList;
				break;
			case Type.MissionIds:
			   List<MissionData> missionIds = Singleton<PreloaderForEditorWindow>.Instance.AllMissions.Values.ToList();
			   Entries = new List<string>();
				// Uses each mission's id field, not the dictionary key.
				for(int i = 0; i < missionIds.Count; i++)
				{
					Entries.Add(missionIds[i].id);
				}
				break;
			case Type.Prisoners:
			   Entries = Singleton<PreloaderForEditorWindow>.Instance.AllPrisoners.Keys.ToList();
				break;
			case Type.PrisonerBehaviour :
			   Entries = PrisonerBehaviours;
			   break;
			case Type.PostEffect :
			   Entries = PostEffectTypes;
			   break;
        }
    }
	private List<string> PrisonerBehaviours
	{
		get
		{
			List<string> list = new List<string>();
			list.Add("sittingalways");
			list.Add("standingalways");
			list.Add("sittingandstanding");
			list.Add("staticsit");
			list.Add("staticstand");
			list.Add("staticdie");
			return list;
		}
	}
	
	private List<string> PostEffectTypes
	{
		get
		{
			List<string> list = new List<string>();
			list.Add("Vignett");
			list.Add("DOF");
			list.Add("Bloom");
			list.Add("ColorCorrection");
			list.Add("T800Vision");
			return list;
		}
	}
	
    /// <summary>
    /// Scans every loaded assembly for subclasses of Character's non-public nested Moving or
    /// Staying types. It keeps only those whose name also matches a non-public nested type of
    /// Human, or else of Player. It returns their state names sorted alphabetically. If a nested
    /// type is not found, IsSubclassOf gets null and throws.
    /// </summary>
    private static List<string> GetPlayerStateNames()
    {
        List<string> allowedStates = new List<string>();
        System.Type movingState = typeof(Character).GetNestedType("Moving", BindingFlags.NonPublic);
        System.Type stayingState = typeof(Character).GetNestedType("Staying", BindingFlags.NonPublic);

        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {

            foreach (var type in assembly.GetTypes())
            {
                if (type.IsSubclassOf(movingState) || type.IsSubclassOf(stayingState))
                {

                    var parentType = typeof(Human).GetNestedType(type.Name, BindingFlags.NonPublic);
                    if (parentType == null)
                        parentType = typeof(Player).GetNestedType(type.Name, BindingFlags.NonPublic);

                    //we only want to get all the states that the player(playerhuman) has 
                    if (parentType != null)
                        allowedStates.Add(State.GetStateName(type));
                }
            }
        }
        return allowedStates.OrderBy(x => x).ToList();
    }

    public List<string> Entries { get; private set; }
}
