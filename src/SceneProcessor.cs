/*
 * Holds the settings for trimming scene objects: a suffix and a folder name, a link distance, two
 * scale tests and an ordered rule table. Each rule is a dictionary. Its name entry is an anchored
 * regular expression over object names, and a rule may add link set to an empty string, a chance
 * float between 25 and 70, or a condition predicate on the GameObject. Patterns overlap:
 * ^Monitor_Off also matches Monitor_Off_Float objects, so one object can satisfy two rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

/// <summary>
/// Every member is static or const, so all users share one rule table and one pair of predicates.
/// </summary>
public class SceneProcessor
{
    /// <summary>
    /// Public and const, so other code can read it, and its value is compiled into each caller.
    /// </summary>
    public const string trimPostfix = "_trimmed";
    private const string trimDirectory = "Trimmed";
    private const float linkDistance = 1.5f;

    /// <summary>
    /// Tests the length of localScale as a vector. The default scale (1,1,1) has length about 1.73
    /// and does not count, while (2,1,1) has length about 2.45 and does. A uniform scale counts
    /// once it exceeds about 1.155 on every axis.
    /// </summary>
    private static Predicate<GameObject> isScaledUp = obj => obj.transform.localScale.magnitude > 2;
    /// <summary>
    /// Exact negation of isScaledUp, so the two ^Monitor_Off rules split objects by scale and only
    /// one of them can match a given object. The rule table stores these delegates when it is
    /// initialized. Static initializers run in textual order, so both predicates must stay declared
    /// above the table or it would hold null conditions.
    /// </summary>
    private static Predicate<GameObject> notScaledUp = obj => !isScaledUp(obj);

    /// Components of game objects are trimmed according to this list. The list `linkerNames` is used to find game
    /// objects that will be linked to the components of this list.
    static List<Dictionary <string, object> > trimWhat = new List<Dictionary<string, object>> {
        // Hide FX
        new Dictionary<string, object> {{"name", "^EyeCandy$"}},
        new Dictionary<string, object> {{"name", "^Airbox"}},
        new Dictionary<string, object> {{"name", "^FX$"}},
        new Dictionary<string, object> {{"name", "^FX_"}},

        new Dictionary<string, object> {{"name", "^b\\) \\{Type:GetItems\\}"}},
        new Dictionary<string, object> {{"name", "^d\\) \\{Type:KillAll\\}"}},
        new Dictionary<string, object> {{"name", "^f\\) \\{Type:Escort\\}"}},
        new Dictionary<string, object> {{"name", "^h\\) \\{Type:Rescue\\}"}},

        // Lamps and panels
        new Dictionary<string, object> {{"name", "^Lamp_Ceiling"}},
        new Dictionary<string, object> {{"name", "^Lamp_"}},
        new Dictionary<string, object> {{"name", "^Access_Panel_"}, {"link", string.Empty}},
        new Dictionary<string, object> {{"name", "^Server_Panel"}},

        // Remove graphics
        new Dictionary<string, object> {{"name", "^Dead_Bodies$"}},
        new Dictionary<string, object> {{"name", "^BloodSphash"}},
        new Dictionary<string, object> {{"name", "^LightGlow"}},
        new Dictionary<string, object> {{"name", "^Decal_"}},
        new Dictionary<string, object> {{"name", "^Background_"}},
        new Dictionary<string, object> {{"name", "^Roof_Aggregate"}},

        // Something from objects
        new Dictionary<string, object> {{"name", "^Obj_Air_Conditioner"}},
        new Dictionary<string, object> {{"name", "^Obj_Metal_Shield"}},
        new Dictionary<string, object> {{"name", "^Obj_Plank"}},
        new Dictionary<string, object> {{"name", "^Roof_Airbox"}},
        new Dictionary<string, object> {{"name", "^Obj_.*_Shield_"}, {"chance", 40f}},
        new Dictionary<string, object> {{"name", "^Raven"}},

        new Dictionary<string, object> {{"name", "^Body_Bag"}},

        new Dictionary<string, object> {{"name", "^Obj_Carton"}},

        new Dictionary<string, object> {{"name", "^zombie_.*_dead_"}},
        
        // Another filter
        new Dictionary<string, object> {{"name", "^Clone_Complex_Pipe"}},
        new Dictionary<string, object> {{"name", "^Clone_Complex_Rail"}},
        new Dictionary<string, object> {{"name", "^Clone_Complex_Lock"}},
        new Dictionary<string, object> {{"name", "^Clone_Complex_Support"}},
        new Dictionary<string, object> {{"name", "^Clone_Tube_Down_..$"}},
        new Dictionary<string, object> {{"name", "^Clone_Tube_Top_..$"}},
        new Dictionary<string, object> {{"name", "^Clone_Complex_Caps_Top"}},

        // Computers and furniture
        new Dictionary<string, object> {{"name", "^Computer_Block"}, {"chance", 50f}},
        new Dictionary<string, object> {{"name", "^Computer_Keyboard$"}, {"link", string.Empty}},
        new Dictionary<string, object> {{"name", "^Shelves"}, {"chance", 40f}},

        // Monitors and servers
        new Dictionary<string, object> {{"name", "^Monitor_Off"}, {"condition", notScaledUp}, {"chance", 70f}},
        new Dictionary<string, object> {{"name", "^Monitor_Off"}, {"condition", isScaledUp}},
        new Dictionary<string, object> {{"name", "^Monitor_Off_Float"}, {"condition", notScaledUp}},
        new Dictionary<string, object> {{"name", "^Monitor_Locked_Float$"}, {"link", string.Empty}},
        new Dictionary<string, object> {{"name", "^Monitor_Research_._Float$"},
            {"link", string.Empty}, {"condition", notScaledUp}
        },
        new Dictionary<string, object> {{"name", "^Monitor_Research_.$"}, {"link", string.Empty}, {"chance", 30f}},
        new Dictionary<string, object> {{"name", "^Server_"}, {"link", string.Empty}, {"chance", 25f}},
    };

    // Names of the components that game objects are linked to.
    static List<string> linkerNames = new List<string> {"GetItem", "ActivateItem"};
}
