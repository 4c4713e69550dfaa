/*
 * Holds the player's Inspector settings on top of the shared character data: footstep sounds,
 * ground and foot objects, renderers for the player material, movement speed factors, the
 * extraction vehicle's blinking rear light and point-shooting factors. It only stores values and
 * has no behaviour of its own.
 */
using UnityEngine;

public class PlayerData : CharacterData
{
    [Tooltip("Footstep sounds")]
    public string[] footStepSound;

    /// <summary>
    /// These are GameObject references, not components, so code that needs their colliders has to
    /// fetch them from the objects.
    /// </summary>
    [Tooltip("Trigger of player ground")]
    public GameObject groundTrigger;
    [Tooltip("Player left foot collider")]
    public GameObject leftFootCollider;
    [Tooltip("Player right foot collider")]
    public GameObject rightFootCollider;

    [Tooltip("Rear light of Extraction vehicle")]
    public LensFlare rearLightFlare;

    [Tooltip("Renderers to set player material. If the list is empty, we will get renderers from the character model submodel")]
    public Renderer[] renderersToSetMaterial;

    /// <summary>
    /// The numbers here are only initial values; values saved on the asset in the Inspector replace
    /// them.
    /// </summary>
    [Tooltip("LOD 1 player speed coefficient in shooting state (is halved card useSpeedCoeffWhenStand set to false)")]
    public float fireStateSpeedCoeff = 0.5f;

    [Tooltip("Player's speed coeff when running")]
    public float runningSpeedCoeff = 2f;

    [Tooltip("FireState turn off after a while with no shots")]
    public float fireStateDelaySec = 0.4f;

    /// <summary>
    /// These three values drive one blinking light: two brightness bounds (defaults 0.7 and 1) and
    /// a frequency (default 5).
    /// </summary>
    [Tooltip("Rear light of Extraction vehicle will change on this value")]
    public float rearLightBrightnessFrom = 0.7f;

    [Tooltip("Rear light of Extraction vehicle will change on this value")]
    public float rearLightBrightnessTo = 1f;

    [Tooltip("Rear light of Extraction vehicle will blink with this frequency")]
    public float rearLightBrightnessFreq = 5f;

    [Tooltip("after the mission is over, background becomes brighter")]
    public float missionFinalFade = 0.46f;

    //----------------- point shooting parameters
    [Tooltip("Updates animator speed depending on time taken to shoot enemy in point shooting mode")]
    public float pointShootingAnimatorSpeedFactor = 10f;

    [Tooltip("Updates time speed factor depending on time taken to shoot enemy in point shooting mode")]
    public float pointShootingTimeSpeedFactor = 5f;

    // Barrel height, used to shoot bullets and bombs. This value is added to look direction of character
    [HideInInspector]
    public float barrelUpOffset;
}
