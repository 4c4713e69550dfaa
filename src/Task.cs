/*
 * Classifies a mission step by finding a marker child and drives its completion. Awake sorts child
 * spawns and covers into lists and keeps the first KillEnemies and all SpawnHostage components.
 * OnStarted calls Restart, which picks the type, target, hint arrow and outline, then subscribes
 * to kill events. Completion arrives through Unity messages (area entry, tap, use) and periodic
 * Update checks, each sending OnTaskCompleted upward. OnFinished hides overlays, raises
 * onTaskCompleted and unsubscribes, and OnDestroy unsubscribes again.
 */
using System.Collections.Generic;
using UnityEngine;

using System;
using System.Linq;

//--------------------------------

public class Task : MonoBehaviourExt
{
    public enum Type
    {
        Unknown, GetItem, ActivateItem, GotoArea, KillBoss, KillAll,
        KillAmount, KillQuantity, KillEnemies, RescueSurvivor, WaitForAction, CutScene, Arena
    };

    /// <summary>
    /// Not serialized; Restart derives it from the children each time it runs.
    /// </summary>
    [System.NonSerialized] public Task.Type type;
    public bool soundWhenCompleted = true;

    private GameObject _target; //< quick type->target or hand set
    private HintArrow _hintArrow; //< quick type->target or hand set
    private bool _isTargetDynamic; //< quick type->target or hand set
    private bool _isTextDynamic; //< quick type->text or hand set
    private bool _isTargetTrackable;
    private bool _waitForFollowingSurvivors;
    /// <summary>
    /// Guards Subscribe so the kill handler is added at most once and only removed when it was
    /// added.
    /// </summary>
    private bool _subscribed;

    [LocalizeAttribute] public string text = "do something!";
    private HashSet<Character> _enemiesToBeKilled = new HashSet<Character>();
    private List<Cover> _allCovers = new List<Cover>();
    private List<Cover> _enemyCovers = new List<Cover>();
    private List<Cover> _playerCovers = new List<Cover>();
    private List<Spawn> _spawns = new List<Spawn>();
    private List<PlayerDroneSpawn> _playerDroneSpawns = new List<PlayerDroneSpawn>();
    /// <summary>
    /// Stays null until Awake fills it, then holds an empty list when there are no hostage spawns.
    /// </summary>
    private List<SpawnHostage> _hostageSpawns = null;
    [System.NonSerialized] public KillEnemies killEnemies;

    //-Public Methods----------------

    public GameObject GetTarget()
    {
        return _target;
    }

    public HintArrow GetTargetHintArrow()
    {
        return _hintArrow;
    }

    public bool IsTargetDynamic()
    {
        return _isTargetDynamic;
    }

    public bool IsTextDynamic()
    {
        return _isTextDynamic;
    }

    public bool IsTargetTrackable()
    {
        return _isTargetTrackable;
    }

    public List<Cover> GetAllCovers()
    {
        return _allCovers;
    }
    public List<Cover> GetEnemyCovers()
    {
        return _enemyCovers;
    }
    public List<Cover> GetPlayerCovers()
    {
        return _playerCovers;
    }

    public List<Spawn> GetSpawns()
    {
        return _spawns;
    }

    public List<PlayerDroneSpawn> GetPlayerDroneSpawns()
    {
        return _playerDroneSpawns;
    }

    public List<SpawnHostage> GetHostageSpawns()
    {
        return _hostageSpawns;
    }
    public string GetText () {
        return string.Empty;
    }

    //-Messages----------------------

    private void Awake()
    {
        LogTo("Mission.Task");

        // A PlayerDroneSpawn goes only to the drone list, so the plain spawn list never holds one.
        foreach (var o in GetComponentsInChildren<Spawn>())
            if (o is PlayerDroneSpawn)
                _playerDroneSpawns.Add(o as PlayerDroneSpawn);
            else
                _spawns.Add(o);

        // A cover lands in one, both or neither of the enemy and player lists, but always in the
        // all list.
        foreach (var cover in GetComponentsInChildren<Cover>())
        {
            _allCovers.Add(cover);

            if (cover is EnemyCover)
                _enemyCovers.Add(cover);
            if (cover is PlayerCover)
                _playerCovers.Add(cover);
        }
            
        {
            // Only the first KillEnemies found among the children is kept; it stays null when
            // there is none.
            var kes = GetComponentsInChildren<KillEnemies>();
            if (kes != null && kes.Length > 0)
                killEnemies = kes[0];
        }

        {
            var arr = GetComponentsInChildren<SpawnHostage>();
            _hostageSpawns = new List<SpawnHostage>(arr);
        }
    }

    protected virtual void OnStarted()
    {
        // Restart must come first so the type and target are set before kill events trigger HUD
        // updates.
        Restart();
        Subscribe(true);
    }

    private void Restart()
    {
        GameObject obj;

        _target = null;

        // Named children are tried in this fixed order and the first match wins, so a task with
        // both GetItem and GotoArea children becomes GetItem.
        if (obj = Util.QuickFindChild(this, "GetItem")) type = Task.Type.GetItem;
        else if (obj = Util.QuickFindChild(this, "ActivateItem")) type = Task.Type.ActivateItem;
        else if (obj = Util.QuickFindChild(this, "GotoArea")) type = Task.Type.GotoArea;
        else if (obj = Util.QuickFindChild(this, "KillAmount")) type = Task.Type.KillAmount;
        else if (obj = Util.QuickFindChild(this, "KillQuantity")) type = Task.Type.KillQuantity;
        else if (obj = Util.QuickFindChild(this, "KillEnemies")) type = Task.Type.KillEnemies;
        else if (obj = Util.QuickFindChild(this, "CutScene"))
        {
            type = Task.Type.CutScene;
            // A cut scene task has no target object.
            obj = null;
        }
            
        else if (obj = Util.FindChildWithComponent<KillBoss>(this)) type = Task.Type.KillBoss;
        else if (obj = Util.FindChildWithComponent<WaitForAction>(this)) type = Task.Type.WaitForAction;
        else log.Warn(gameObject, "unknown task's type for '{0}'", gameObject.name);

        _target = obj;
      
        // dynamic target is target where category icon will "show up" e.g. in aiming circle;
        // it can be true for boss that is resurrected after task is shown
        _isTargetDynamic = type == Type.KillBoss;
  
        // Text counts as dynamic only for kill-count types while the mission is an onslaught.
        _isTextDynamic = (type == Type.KillAmount || type == Type.KillQuantity || type == Type.Arena) && Scene.Mission.Data.IsOnslaught();
  
        // GetItem and ActivateItem are always trackable; GotoArea is trackable only when its
        // GotoArea component has showArrow set.
        _isTargetTrackable = 
        (type == Type.GetItem || type == Type.ActivateItem)
        || (type == Type.GotoArea
                && _target.GetComponent<GotoArea>()
                && _target.GetComponent<GotoArea>().showArrow);

        if (type == Type.GetItem
            || (type == Type.GotoArea
                && _target.GetComponent<GotoArea>()
                && _target.GetComponent<GotoArea>().showArrow))
        {
          // The arrow points at a child whose name starts with Item_ when one exists, otherwise at
          // the target itself.
          var arrowTarget = Util.FindCustomChild(_target, n => n.name.StartsWith("Item_")) ?? _target;
          HintArrow.Create(arrowTarget);
        }
        // Looks up a HintArrow among this task's children; it stays null when none is found there.
        _hintArrow = GetComponentInChildren<HintArrow>();

        // Outline colors: white for the GetItem target, yellow for the ActivateItem item, red for
        // the boss and for each KillAll enemy.
        if (type == Type.GetItem)
        {
            Main.Instance.Visual.ShowOutline(_target, new Color(1.0f, 1.0f, 1.0f), true);
        }
        else if (type == Type.ActivateItem)
        {
            var item = Util.FindCustomChild(this, n => n.name.StartsWith("Item_"));
            if (item != null)
                Main.Instance.Visual.ShowOutline(item, new Color(1.0f, 1.0f, 0.0f), true);
        }
        else if (type == Type.KillBoss)
        {
            Main.Instance.Visual.ShowOutline(_target, new Color(1.0f, 0.0f, 0.0f), true);
        }
        else if (type == Type.KillAll)
        {
            foreach (var e in _enemiesToBeKilled)
                Main.Instance.Visual.ShowOutline(e.gameObject, new Color(1.0f, 0.0f, 0.0f), true);
        }

        // GetText returns an empty string, so the HUD receives an empty message.
        if (Scene.Mission.Data.IsOnslaught() && Main.Instance.Nui.hud != null)
            Main.Instance.Nui.hud.ShowTaskMessage(GetText());
    }

    private void Subscribe(bool subscribe)
    {
        if (subscribe && !_subscribed)
        {
            Main.Instance.Events.onKill += OnKill;
            _subscribed = true;
        }
        else if (!subscribe && _subscribed)
        {
            // During teardown Main may already be gone, so removal is skipped but the flag is
            // still cleared.
            if (Main.Exists)
                Main.Instance.Events.onKill -= OnKill;
            _subscribed = false;
        }
    }


    private void OnKill(Character killer, Character victim, DamageInfo damage)
    {
        // Refreshes the task message on every kill, with the same onslaught and HUD checks as
        // Restart.
        if (Scene.Mission.Data.IsOnslaught() && Main.Instance.Nui.hud != null)
            Main.Instance.Nui.hud.ShowTaskMessage(GetText());
    }

    protected virtual void OnFinished()
    {
        // RescueSurvivor tasks keep their overlays after finishing.
        if (type != Task.Type.RescueSurvivor)
        Main.Instance.Visual.HideOverlays(this.gameObject);
        Main.Instance.Events.onTaskCompleted(this);
        // Unsubscribing last keeps kill updates running until the completion event has been
        // raised.
        Subscribe(false);
    }

    private void OnDestroy()
    {
        Subscribe(false);
    }

    private void OnEnterArea(AreaVisitInfo info)
    {
        // Each branch needs a Player visitor and an area with the exact name; GotoArea does not
        // finish here but sets a flag that Update acts on.
        if (info.visitor is Player && type == Type.GetItem && info.area.name == "TriggeringArea")
        {
            SendMessageUpwards("OnTaskCompleted");
        }
        else if (info.visitor is Player && type == Type.GotoArea && info.area.name == "GotoArea")
        {
            _waitForFollowingSurvivors = true;
        }
        else if (info.visitor is Player && type == Type.RescueSurvivor && info.area.name == "RescueArea")
        {
            SendMessageUpwards("OnTaskCompleted");
        }
    }

    private void OnUiTap()
    {
        if (type == Type.GetItem)
        {
            // A squared distance under 16 means the player is within 4 units of the item.
            if ((Scene.Player.transform.position - _target.transform.position).sqrMagnitude < 16)
            SendMessageUpwards("OnTaskCompleted");
        }
    }


    private string SubText(string text)
    {
        var subtext = string.Empty;

        // With subtext empty, both formatting branches are skipped and the text is returned
        // unchanged.
        if (text.Contains("{0}") && subtext != string.Empty) return string.Format(text, subtext);
        else if (subtext != string.Empty) return string.Format("{0} ({1})", text, subtext);
        else return text;
    }

    public string DebugInfo()
    {
        var info = string.Empty;

        // The "0" format rounds each coordinate to a whole number.
        if (type == Task.Type.GetItem || type == Task.Type.ActivateItem)
        {
          var item = Util.FindCustomChild(this, n => n.name.StartsWith("Item_"));
          if (item != null)
            info = string.Format("{0} at {1}", item.name, item.transform.position.ToString("0"));
        }
        else if (type == Task.Type.GotoArea)
        {
            info = string.Format("to {0}", transform.position.ToString("0"));
        }
        else if (type == Task.Type.KillBoss)
        {
            info = string.Format("{0} at {1}", _target.name, _target.transform.position);
        }
        else if (type == Task.Type.KillAll)
        {
            // Only the enemies count is filled in; -1 fills the other three slots.
            info = string.Format("left - scenarios: {0}, enemies: {1}, attacking: {2}, specials: {3}",
                -1, _enemiesToBeKilled.Count, -1, -1);
        }
        else if (type == Task.Type.KillAmount)
        {
            info = "-";
        }
        else if (type == Task.Type.KillQuantity)
        {
            info = "-";
        }
        else if (type == Task.Type.KillEnemies)
        {
            info = "-";
        }
        else if (type == Task.Type.RescueSurvivor)
        {
            info = string.Format("at {0}", _target.transform.position.ToString("0"));
        }
        else if (type == Task.Type.WaitForAction)
        {
            info = string.Format("for {0}", _target.GetComponent<WaitForAction>().type.ToString());
        }
        else if (type == Task.Type.CutScene)
        {
            info = "-";
        }
        else
        {
            info = "?";
        }

        return string.Format("{0}, {1}", type.ToString(), info);
    }

    private void OnUse(GameObject obj)
    {
        SendMessageUpwards("OnTaskCompleted");
    }

    private void OnScenarioCompleted(GameObject scenario)
    {
      return;
    }

    private void OnCharacterDying(Character character)
    {
        // Dying enemies are dropped from the kill set only for KillAll tasks.
        if (type == Type.KillAll && _enemiesToBeKilled.Contains(character))
        {
            _enemiesToBeKilled.Remove(character);
        }
    }

    private void OnSpawnedKillBoss(GameObject obj)
    {
        // Restart re-derives the type, target and outlines from the current children.
        if (type == Type.KillAll)
        {
            Restart();
        }
    }

    //-WaitForAction-----------------

    public void ReportAction(WaitForAction.Type type, string argument)
    {
        // The parameter named type hides the field, hence this.type for the task's own type.
        if (this.type == Task.Type.WaitForAction)
        {
            GetComponentInChildren<WaitForAction>().ReportAction(type, argument);
        }
    }

    protected virtual void Update()
    {
        // Checked about once per second; KillAll completes only once both the tracked set and the
        // scene's enemy list are empty.
        if (type == Type.KillAll && Util.DoRarely(this, "recheck_all_killed", 1.0f))
        {
            if (_enemiesToBeKilled.Count == 0 && Scene.Enemies.Count == 0)
                SendMessageUpwards("OnTaskCompleted");
        }

        // While the flag stays set, OnTaskCompleted is sent at most about every 0.5 s.
        if (_waitForFollowingSurvivors && Util.DoRarely(this, "wait_for_survivor", 0.5f))
        {
            SendMessageUpwards("OnTaskCompleted");
        }
    }
}
