/*
 * Turns the DeviceGeneration tier into Unity quality settings, a set of feature flags that other
 * code reads, and a shader LOD cap. The constructor fixes the frame rate at 60 and runs
 * UpdateQualitySetup. That method resets Unity's global options, derives nearly every flag from
 * whether the tier is Low, and picks separate shader LOD values for game and home scenes. It then
 * calls UpdateShaderLOD to apply the value that matches the current scene. DeviceGeneration is a
 * plain public field, so changing it has no effect until UpdateQualitySetup runs again.
 */
using UnityEngine;

public class QualitySetter
{
    /// <summary>
    /// Shader LOD caps for game scenes and non-game scenes. For the High, Medium and Low tiers,
    /// UpdateQualitySetup replaces the 600 starting values before they are first applied.
    /// </summary>
    private int _shaderLODGame = 600;
    private int _shaderLODHome = 600;
    public bool ScreenCachingEnabled
    {
        get;
        private set;
    }

    public bool ShadowsEnabled
    {
        get;
        private set;
    }

    public bool PostEffects
    {
        get;
        set;
    }

    public bool VREffect
    {
        get;
        set;
    }

    public bool EyeCandyOnScene
    {
        get;
        set;
    }

    public bool DecalsOnScene
    {
        get;
        set;
    }

    public bool HitEffectsOnScene
    {
        get;
        set;
    }

    public bool ShellEffectsOnScene
    {
        get;
        set;
    }

    public bool ComplexShadows
    {
        get;
        set;
    }

    public bool HitSoundsOnScene
    {
        get;
        set;
    }

    public bool PrecacheSoundEffects
    {
        get;
        set;
    }

    public bool MuzzleFireLightEnabled
    {
        get;
        set;
    }

    public bool MuzzleFireFlaresEnabled
    {
        get;
        set;
    }

    public bool ElectroShockLightEnabled
    {
        get;
        set;
    }

    public bool ProjectedTexturesEnabled
    {
        get;
        set;
    }

    public bool BlastWaveEnabled
    {
        get;
        set;
    }

    public bool DepthShadows
    {
        get;
        set;
    }

    public bool SoftDepthShadows
    {
        get;
        set;
    }

    public bool AdvancedUIAnimations
    {
        get;
        set;
    }

    public bool ClearUICacheOnLoading
    {
        get;
        set;
    }

    public bool simplifiedHudUI
    {
        get;
        set;
    }

    public bool smokeInMainMenu
    {
        get;
        set;
    }

    public float DecalLayerCullDistance
    {
        get;
        private set;
    }

    public float EyeCandyLayerCullDistance
    {
        get;
        private set;
    }

    public bool isTablet
    {
        get;
        private set;
    }

    public bool canSetMaxAntiAliasingOnMenu
    {
        get;
        private set;
    }

    public bool canCreateTutorialDarkEffect
    {
        get;
        private set;
    }

    public static bool PlayHavenEnabled = true;

    public static bool BurstlyEnabled = true;

    public static bool TapjoyVideoEnabled = true;

    public static bool FacebookEnabled = true;

    /// <summary>
    /// UpdateQualitySetup reads this tier. It defaults to High, so a fresh instance turns on every
    /// tier-dependent flag unless the tier is changed and setup runs again.
    /// </summary>
    public eGeneration DeviceGeneration = eGeneration.High;

    public void UpdateShaderLOD()
    {
        // Outside game scenes the home value is used; on Medium, for example, a game scene gets
        // 300 and the menu gets 200. Unity skips subshaders whose LOD is above this global cap,
        // and calling this again after a scene change is what switches between the two values.
        Shader.globalMaximumLOD = ((!SceneLoader.IsGameScene()) ? _shaderLODHome : _shaderLODGame);
    }

    public QualitySetter()
    {
        // UpdateQualitySetup sets vSyncCount to 0, which lets Unity honour this target instead of
        // syncing to the display.
        Application.targetFrameRate = 60;
        UpdateQualitySetup();
    }

    private void SetupQualitySettings()
    {
        SetupQualitySettingsAndroid();
    }

    private bool ContainsQuality(params string[] list)
    {
        // The check is an exact name match against the currently active quality level. An empty
        // list returns false, so OffForQualities then returns true.
        string text = QualitySettings.names[QualitySettings.GetQualityLevel()];
        string[] array = list;
        foreach (string text2 in array)
        {
            if (text2 == text)
            {
                return true;
            }
        }
        return false;
    }

    private bool OffForQualities(params string[] list)
    {
        return !ContainsQuality(list);
    }

    private bool OnForQualities(params string[] list)
    {
        return ContainsQuality(list);
    }

    public void UpdateQualitySetup()
    {
        // These global Unity options are reset on every run, whatever the tier, so any earlier
        // anisotropic, anti-aliasing or vsync changes are overwritten.
        QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
        QualitySettings.antiAliasing = 0;
        // The budget is 1 unless DeviceGeneration is the enum's zero-valued member, in which case
        // particle raycasts get no budget.
        QualitySettings.particleRaycastBudget = ((DeviceGeneration != 0) ? 1 : 0);
        QualitySettings.vSyncCount = 0;
        // Each tier-dependent flag below is true for High and Medium and false only for Low.
        // ShadowsEnabled and canSetMaxAntiAliasingOnMenu are forced off for every tier.
        ScreenCachingEnabled = DeviceGeneration != eGeneration.Low;
        ShadowsEnabled = false;
        PostEffects = DeviceGeneration != eGeneration.Low;
        EyeCandyOnScene = DeviceGeneration != eGeneration.Low;
        DecalsOnScene = DeviceGeneration != eGeneration.Low;
        HitEffectsOnScene = DeviceGeneration != eGeneration.Low;
        ShellEffectsOnScene = DeviceGeneration != eGeneration.Low;
        ComplexShadows = DeviceGeneration != eGeneration.Low;
        HitSoundsOnScene = DeviceGeneration != eGeneration.Low;
        AdvancedUIAnimations = DeviceGeneration != eGeneration.Low;
        PrecacheSoundEffects = DeviceGeneration != eGeneration.Low;
        ElectroShockLightEnabled = DeviceGeneration != eGeneration.Low;
        MuzzleFireLightEnabled = DeviceGeneration != eGeneration.Low;
        MuzzleFireFlaresEnabled = DeviceGeneration != eGeneration.Low;
        ProjectedTexturesEnabled = DeviceGeneration != eGeneration.Low;
        BlastWaveEnabled = DeviceGeneration != eGeneration.Low;
        DepthShadows = DeviceGeneration != eGeneration.Low;
        SoftDepthShadows = DeviceGeneration != eGeneration.Low;
        ClearUICacheOnLoading = DeviceGeneration != eGeneration.Low;
        simplifiedHudUI = DeviceGeneration != eGeneration.Low;
        smokeInMainMenu = DeviceGeneration != eGeneration.Low;
        canSetMaxAntiAliasingOnMenu = false;
        // The physics timestep and both cull distances are the same for every tier.
        TimeControl.PhysicsFixedTimestep = 0.025f;
        DecalLayerCullDistance = 30f;
        EyeCandyLayerCullDistance = 30f;
        canCreateTutorialDarkEffect = DeviceGeneration != eGeneration.Low;
        // Only High, Medium and Low set LOD values. Any other value keeps what the fields held
        // before, which is 600 on the first run.
        switch (DeviceGeneration)
        {
            case eGeneration.High:
                _shaderLODGame = 500;
                _shaderLODHome = 500;
                break;
            case eGeneration.Medium:
                _shaderLODGame = 300;
                _shaderLODHome = 200;
                break;
            case eGeneration.Low:
                _shaderLODGame = 200;
                _shaderLODHome = 200;
                break;
        }
        // This is applied last so the cap reflects the values just chosen.
        UpdateShaderLOD();
    }

    private void SetupQualitySettingsEditor()
    {
        SetQualitySettingByName("PC&Mac");
        isTablet = false;
        canSetMaxAntiAliasingOnMenu = true;
    }

    private void SetupQualitySettingsAndroid()
    {
        SetQualitySettingByName("AndroidHigh");
        isTablet = false;
        canSetMaxAntiAliasingOnMenu = false;
    }

    private void SetQualitySettingByName(string qualitySettingName)
    {
        // The search is linear and matches exact names; with names Low and AndroidHigh, for
        // example, AndroidHigh stops the loop at 1. If nothing matches, i ends equal to the
        // length, which the check below catches.
        int i;
        for (i = 0; i < QualitySettings.names.Length; i++)
        {
            if (QualitySettings.names[i].Equals(qualitySettingName))
            {
                break;
            }
        }
        if (i >= QualitySettings.names.Length)
        {
            // A missing name is logged and the code falls back to the first quality level rather
            // than throwing.
            HdDebug.Error("Cannot find quality settings for " + qualitySettingName);
            i = 0;
        }
        // The true argument also tells Unity to apply expensive changes such as anti-aliasing
        // immediately.
        QualitySettings.SetQualityLevel(i, true);
    }
}
