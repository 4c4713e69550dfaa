/*
 * Keeps a running mission score from gameplay events: enemy and informant kills, hostage rescues,
 * enemy cover destruction and the player's remaining health at mission end. Each award becomes a
 * Record that is added to history at once, so GetScore is always up to date. Display is paced by a
 * countdown timer: records that arrive while it runs wait in a queue, and Update releases them one
 * at a time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MissionScore : MonoBehaviour
{
    public class Record
    {
        public string message;
        public float score;
        public float xp;
        public float sc;
        /// <summary>
        /// Seconds added to or taken from the mission clock. Zero means the record has no time
        /// part.
        /// </summary>
        public float time;
    }

    const float rescuedHostage = 150;
    const float destroyedCover = 50;

    const float captureInformant = 300;
    const float loseInformant = 0;

    const float scannedKillMult = 0.25f;
    const float pointShootingKillMult = 2;

    /// <summary>
    /// End-of-mission bonuses for remaining health above 75% and above 50%.
    /// </summary>
    const float muchHealth = 400;
    const float someHealth = 200;

    /// <summary>
    /// Kills of enemies that lived less than this many seconds earn a fast-shot bonus.
    /// </summary>
    const float fastKillTime = 8;
    const float fastKillMult = 1;
    const float slowKillMult = -0.5f;

    const float informantXp = 20;
    const float informantSc = 50;
    const float informantTime = 5;

    const float enemyXp = 0;
    const float enemySc = 0;
    const float enemyTime = 0;

    public int coversDestoyed;

    List<Record> history = new List<Record>();
    Queue<Record> queue  = new Queue<Record>();
    CountdownTimer timer = new CountdownTimer();


    void Awake()
    {
        Subscribe(true);
    }

    void Update()
    {
        // Queued records are already in history. Passing fromQueue avoids adding them a second
        // time or flipping their time sign again.
        if (queue.Any() && !timer.IsRunning())
            Score(queue.Dequeue(), true);
    }

    void OnDestroy()
    {
        if (Main.Exists)
            Subscribe(false);
    }

    void Subscribe(bool subscribe)
    {
        if (subscribe)
        {
            Main.Instance.Events.onKill += OnKill;
            Main.Instance.Events.onMissionStarted += OnMissionStarted;
            Main.Instance.Events.onMissionFinished += OnMissionFinished;
        }
        else
        {
            Main.Instance.Events.onKill -= OnKill;
            Main.Instance.Events.onMissionStarted -= OnMissionStarted;
            Main.Instance.Events.onMissionFinished -= OnMissionFinished;
        }
    }

    void OnMissionStarted(MissionData mission)
    {
    }

    void OnMissionFinished(Mission1.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
        // The comparisons are strict: a health fraction of 0.8 earns 400, exactly 0.75 earns 200,
        // and 0.5 or less earns nothing.
        float health = Scene.Player.health / Scene.Player.healthTotal;

        if (health > 0.75f)
            Score(Singleton<HdLocalizationManager>.Instance.Localize("robocop system damage: low"), muchHealth);
        else if (health > 0.5f)
            Score(Singleton<HdLocalizationManager>.Instance.Localize("robocop system damage: moderate"), someHealth);
    }

    void OnKill(Character killer, Character victim, DamageInfo info)
    {
        if (victim.IsEnemy())
        {
            Bot bot = victim as Bot;

            if (bot != null && bot.IsInformant())
            {
                // Only a scanned informant counts as captured, which pays the bonus along with XP,
                // soft currency and time. An unscanned informant earns a zero-score record.
                if (bot.IsScanned())
                    Score(Singleton<HdLocalizationManager>.Instance.Localize("informant captured"), victim.data.score + captureInformant, informantXp, informantSc, informantTime);
                else
                    Score(Singleton<HdLocalizationManager>.Instance.Localize("informant wasted"), loseInformant);
            }
            else
            {
                // Bonuses stack on the enemy's base score. For a base score of 100, a scanned kill
                // 5 s after spawn adds 100, then 25, then 100. Point shooting adds another 200,
                // for 425 in total.
                Score(Singleton<HdLocalizationManager>.Instance.Localize("enemy neutralized"), victim.data.score);

                if (bot != null && bot.IsScanned())
                    Score(Singleton<HdLocalizationManager>.Instance.Localize("scanned"), scannedKillMult * victim.data.score, 0, 0, 0);

                if (victim.TimeLived() < fastKillTime)
                    Score(Singleton<HdLocalizationManager>.Instance.Localize("fast shot"), fastKillMult * victim.data.score);
            }

            if (Scene.Player.isPointShooting)
                Score(Singleton<HdLocalizationManager>.Instance.Localize("point shooting"), pointShootingKillMult * victim.data.score);
        }
    }

    public void OnHostageWasRescued(Hostage hostage)
    {
        Score(Singleton<HdLocalizationManager>.Instance.Localize("hostage rescued"), rescuedHostage);
    }

    public void OnDestructibleWasDestroyed(Cover cover)
    {
        if (cover is EnemyCover)
        {
            Score(Singleton<HdLocalizationManager>.Instance.Localize("cover destroyed"), destroyedCover);
            // Only enemy covers count, for both the score and this public counter.
            coversDestoyed++;
        }
    }

    void Score(string message, float score, float xp, float sc, float time)
    {
        Record r      = new Record();
        r.message     = message;
        r.score       = score;
        r.xp          = xp;
        r.sc          = sc;
        r.time        = time;
        Score(r);
    }

    void Score(string message, float score)
    {
        Record r      = new Record();
        r.message     = message;
        r.score       = score;
        Score(r);
    }

    void Score(Record record)
    {
        Score(record, false);
    }

    /// <summary>
    /// The history add and the survival time flip happen only on first arrival. In survival, time
    /// on the clock is negated, so a +5 s record shows as -5 s.
    /// </summary>
    void Score(Record record, bool fromQueue)
    {
        if (!fromQueue)
            history.Add(record);
        
        bool time = record.time != 0;

        if (!fromQueue)
            if (time)
                if (Scene.Mission.Data.IsSurvival())
                    record.time *= -1;

        if (timer.IsRunning())
        {
            queue.Enqueue(record);
            return;
        }

        bool enableMissionScore = false;

        if (enableMissionScore && Main.Instance.Nui.hud)
        {
            // The "+#;-#;0" format prints a sign for non-zero values, so 150 shows as "+150", -5
            // as "-5" and 0 as "0". The 1.2 s timer then holds back the next record.
            Main.Instance.Nui.hud.ShowScore
            (	
                string.Format("{0} {1:+#;-#;0}", record.message, Mathf.CeilToInt(record.score)) +
                (time == false ? string.Empty : string.Format("\n{0:+#;-#;0} {1}", record.time, Singleton<HdLocalizationManager>.Instance.Localize("sec")))
            );

            timer.Run(1.2f);
        }
    }

    #region Public

    public float GetScore()
    {
        // Queued records are included, because they enter history before they are shown.
        return history.Select(r => r.score).Sum();
    }
    /// <summary>
    /// Returns the live list itself, so callers see records added later.
    /// </summary>
    public IEnumerable<Record> GetScoreHistory()
    {
        return history;
    }
    #endregion
}
