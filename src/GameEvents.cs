/// <summary>
/// Fills an event manager's condition and action factories, registering each event type under its
/// TypeName string together with its Creator. Register is the only public entry point, and it does
/// conditions first, then actions. In each half, HdEventPropertyManager adds its own entries before
/// the game's types follow in a fixed list. The class keeps no state of its own, so everything it
/// registers lands in the factories owned by the manager passed in.
/// </summary>
public static class GameEvents
{
    /// <summary>
    /// Both factories are read from the manager passed in. A null manager throws
    /// NullReferenceException on the first property access, before anything is registered.
    /// </summary>
    public static void Register(HdEventManager eventManager)
    {
        RegisterConditions(eventManager.ConditionFactory);
        RegisterActions(eventManager.ActionFactory);
    }

    /// <summary>
    /// Conditions and actions go to different factory types, HdEventConditionFactory and
    /// HdEventActionFactory, so each list needs its own method and its own factory argument.
    /// </summary>
    private static void RegisterConditions(HdEventConditionFactory factory)
    {
        // HdEventPropertyManager registers its entries ahead of the types listed below, so both
        // sets end up in the same condition factory.
        HdEventPropertyManager.RegisterConditions(factory);
        // Each line pairs a data class's TypeName key with its Creator. A new condition type needs
        // one more line of this form, with both members taken from that same class.
        factory.Register(DelayConditionData.TypeName, DelayConditionData.Creator);
        factory.Register(EnemyCountData.TypeName, EnemyCountData.Creator);
        factory.Register(PlayerStateData.TypeName, PlayerStateData.Creator);
        factory.Register(FriendCountData.TypeName, FriendCountData.Creator);
        factory.Register(DestructibleCountData.TypeName, DestructibleCountData.Creator);
        factory.Register(EnemyCountByTypeData.TypeName, EnemyCountByTypeData.Creator);
        factory.Register(TimerConditionData.TypeName, TimerConditionData.Creator);
        factory.Register(HeadShotCounterData.TypeName, HeadShotCounterData.Creator);
        factory.Register(SecondaryKillCountData.TypeName, SecondaryKillCountData.Creator);
        factory.Register(ExplosionKillCountData.TypeName, ExplosionKillCountData.Creator);
        factory.Register(PlayerAccuracyData.TypeName, PlayerAccuracyData.Creator);
        factory.Register(DismemberCountData.TypeName, DismemberCountData.Creator);
        factory.Register(SpecificEnemyHealthData.TypeName, SpecificEnemyHealthData.Creator);
    }

    /// <summary>
    /// Does for the action factory what RegisterConditions does for conditions, with a much longer
    /// list: fifty action types here against thirteen condition types.
    /// </summary>
    private static void RegisterActions(HdEventActionFactory factory)
    {
        // As with conditions, the HdEventPropertyManager entries go in first and the game's own
        // action types follow.
        HdEventPropertyManager.RegisterActions(factory);
        factory.Register(AttachPrefabData.TypeName, AttachPrefabData.Creator);
        factory.Register(CameraZoomData.TypeName, CameraZoomData.Creator);
        factory.Register(InitNPCPoolData.TypeName, InitNPCPoolData.Creator);
        factory.Register(InitBotPoolData.TypeName, InitBotPoolData.Creator);
        factory.Register(InitPrisonerPoolData.TypeName, InitPrisonerPoolData.Creator);
        factory.Register(ActivateDynamicObjectData.TypeName, ActivateDynamicObjectData.Creator);
        factory.Register(SpawnGenericFighterData.TypeName, SpawnGenericFighterData.Creator);
        factory.Register(SpawnTurretData.TypeName, SpawnTurretData.Creator);
        factory.Register(SetStateForTurretData.TypeName, SetStateForTurretData.Creator);
        factory.Register(MissionCompleteData.TypeName, MissionCompleteData.Creator);
        factory.Register(MoveToNextStageData.TypeName, MoveToNextStageData.Creator);
        factory.Register(MoveNPCData.TypeName, MoveNPCData.Creator);
        factory.Register(PlayerSpawnData.TypeName, PlayerSpawnData.Creator);
        factory.Register(PlayMusicData.TypeName, PlayMusicData.Creator);
        factory.Register(PlayLevelAmbientSoundData.TypeName, PlayLevelAmbientSoundData.Creator);
        factory.Register(PlayStingerData.TypeName, PlayStingerData.Creator);
        factory.Register(PlaySoundEffect2dData.TypeName, PlaySoundEffect2dData.Creator);
        factory.Register(PlaySoundEffect3dData.TypeName, PlaySoundEffect3dData.Creator);
        factory.Register(RotateCameraData.TypeName, RotateCameraData.Creator);
        factory.Register(SetCoverPointsData.TypeName, SetCoverPointsData.Creator);
        factory.Register(SpawnEnemiesData.TypeName, SpawnEnemiesData.Creator);
        factory.Register(WarStateData.TypeName, WarStateData.Creator);
        factory.Register(MissionTimerData.TypeName, MissionTimerData.Creator);
        factory.Register(EnemySetTargetData.TypeName, EnemySetTargetData.Creator);
        factory.Register(SetDefaultWeaponData.TypeName, SetDefaultWeaponData.Creator);
        factory.Register(TriggerNPCActionData.TypeName, TriggerNPCActionData.Creator);
        factory.Register(StartGlobalTimerActionData.TypeName, StartGlobalTimerActionData.Creator);
        factory.Register(SetNPCTargetData.TypeName, SetNPCTargetData.Creator);
        factory.Register(SetMissionCriticalNPCData.TypeName, SetMissionCriticalNPCData.Creator);
        factory.Register(StopGlobalTimerData.TypeName, StopGlobalTimerData.Creator);
        factory.Register(TriggerEnvironmentEffectData.TypeName, TriggerEnvironmentEffectData.Creator);
        factory.Register(DisableLaserGateData.TypeName, DisableLaserGateData.Creator);
        factory.Register(HideButtonActionData.TypeName, HideButtonActionData.Creator);
        factory.Register(ModifyEnemyDamageData.TypeName, ModifyEnemyDamageData.Creator);
        factory.Register(ModifyAccuracyData.TypeName, ModifyAccuracyData.Creator);
        factory.Register(ModPlayerHealthData.TypeName, ModPlayerHealthData.Creator);
        factory.Register(TutorialPopupEventData.TypeName, TutorialPopupEventData.Creator);
        factory.Register(StartDelayData.TypeName, StartDelayData.Creator);
        factory.Register(TagDestructiblesData.TypeName, TagDestructiblesData.Creator);
        factory.Register(DisplayNarrativeData.TypeName, DisplayNarrativeData.Creator);
        factory.Register(KillCharacterData.TypeName, KillCharacterData.Creator);
        factory.Register(SetTimeScaleData.TypeName, SetTimeScaleData.Creator);
        factory.Register(SpawnPrisonerData.TypeName, SpawnPrisonerData.Creator);
        factory.Register(MovePrisonerData.TypeName, MovePrisonerData.Creator);
        factory.Register(KillPrisonersData.TypeName, KillPrisonersData.Creator);
        factory.Register(ResetGlobalTimerData.TypeName, ResetGlobalTimerData.Creator);
        factory.Register(HighlightObjectData.TypeName, HighlightObjectData.Creator);
        factory.Register(ShowHideLocatorObjectsData.TypeName, ShowHideLocatorObjectsData.Creator);
        factory.Register(PostProcessEventData.TypeName, PostProcessEventData.Creator);
        factory.Register(CameraShakeData.TypeName, CameraShakeData.Creator);
    }
}
