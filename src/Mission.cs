/*
 * Runs a mission scene built from a hierarchy of child GameObjects whose names carry markers such
 * as [Task], [Selector], {Type:...} or {Tag:...}. Init picks the MissionData and turns the
 * hierarchy into a linked graph with TreeProcessor. It walks that graph once through PickNextNode
 * to fix a single route, prunes the route by wave stages and by weighted random picks among tagged
 * objects, and destroys everything off the route. ProceedToNextTask then activates route nodes in
 * order until it reaches a task, while OnTaskCompleted and the failure handlers either advance it
 * or end the run through ExitMission. Penalty-driven modifiers and AutoBalance scale combat values
 * from the mission's difficulty and the real damage totals recorded so far.
 */
using System.Diagnostics;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Belongs on the root of the mission hierarchy: Init reads this object's children as the mission
/// graph and destroys the ones the chosen route does not use.
/// </summary>
public class Mission : MonoBehaviourExt
{
    public const bool autoBalanceAffectsSniping = false;
    public const bool autoBalanceAffectsGrenades = false;

    /// <summary>
    /// Chooses which of a task's cover lists GetCovers and GetCoversForTask return; a value outside
    /// the three cases falls back to all covers.
    /// </summary>
    public enum CoverFilter
    {
        All,
        Enemy,
        Player,
    };

    /// <summary>
    /// Stored from the app's last chosen difficulty in Init and passed to MissionRecommendations
    /// for the penalty values; DifficultyToString shows Normal through the "MEDIUM" localisation
    /// key.
    /// </summary>
    public enum Difficulty
    {
        Easy,
        Normal,
        Hard,
    };

    /// <summary>
    /// Builds two results from one recursive pass over the child hierarchy: Graphviz DOT text in
    /// text and an adjacency map in tree. An instance keeps its counters, ids and map, so each
    /// instance should process a single root only once.
    /// </summary>
    private class TreeProcessor
    {
        /// <summary>
        /// Edges in both directions for one node; more than one entry in next marks a branch that
        /// PickNextNode must resolve.
        /// </summary>
        public class NodeInfo
        {
            public List<GameObject> previous = new List<GameObject>();
            public List<GameObject> next = new List<GameObject>();
        }

        private StringBuilder text = new StringBuilder();
        private int nodeIdGen;
        private int tabOffset;
        /// <summary>
        /// Ids are handed out on first sight, counting from 1, so the DOT output refers to nodes by
        /// number rather than by object names, which may repeat.
        /// </summary>
        private Dictionary<GameObject, string> nodeIds = new Dictionary<GameObject, string>();

        private Dictionary<GameObject, NodeInfo> tree = new Dictionary<GameObject, NodeInfo>();
        /// <summary>
        /// The first child visited, which is the root's first child in sorted order; once set it is
        /// never replaced, and it is the entry point of the route.
        /// </summary>
        private GameObject firstNode;

        public string GenerateGraph(GameObject root)
        {
            ProcessTree(root);
            return text.ToString();
        }

        /// <summary>
        /// Runs the same pass as GenerateGraph but hands back the adjacency map and entry node
        /// instead of the DOT text.
        /// </summary>
        public void GenerateTree(GameObject root, out Dictionary<GameObject, NodeInfo> tree_, out GameObject firstNode_)
        {
            ProcessTree(root);
            tree_ = tree;
            firstNode_ = firstNode;
        }

        /// <summary>
        /// Writes the digraph header with a default lightgray fill, raises the indent for the body
        /// and processes the root. tabOffset is not lowered again afterwards, which is one reason
        /// an instance suits a single run.
        /// </summary>
        public void ProcessTree(GameObject root)
        {
            text.Append("digraph Mission\n");
            text.Append("{\n");
            text.Append("\tnode [style=filled,color=lightgray];\n");
            tabOffset++;
            Process(root, null);
            text.Append("}\n");
        }

        private string GetId(GameObject node)
        {
            if (!nodeIds.ContainsKey(node))
            {
                // Pre-increment makes the first id "1".
                nodeIds[node] = (++nodeIdGen).ToString();
            }
            return nodeIds[node];
        }

        public string Tab(int shift)
        {
            return new string('\t', tabOffset + shift);
        }

        public string Tab()
        { 
            return Tab(0);
        }

        /// <summary>
        /// Registers the node in tree if needed and writes its DOT line. The style follows the
        /// first marker found in the order Task, Action, Trigger, Selector, so a name holding both
        /// [Task] and [Action] is drawn as a blue task box.
        /// </summary>
        public void Node(GameObject node)
        {
            if (!tree.ContainsKey(node))
            {
                tree[node] = new NodeInfo();
            }
            var spec = IsTask(node) ? "[color=lightblue,shape=box]" : (IsAction(node) ? "[color=orange]" : (IsTrigger(node) ? "[color=green]" : (IsSelector(node) ? "[color=violet]" : string.Empty)));
            text.Append(string.Format("{0}{1} [label=\"{2}\"]{3};\n", new string('\t', tabOffset), GetId(node), node.name, spec != string.Empty ? " " + spec : string.Empty));
        }

        /// <summary>
        /// tree[from] is read without a check, so from must already have gone through Node. The
        /// target is registered on demand because edges often point forward to a sibling that has
        /// not been visited yet.
        /// </summary>
        public void Link(GameObject from, GameObject to)
        {
            tree[from].next.Add(to);
            if (!tree.ContainsKey(to))
            {
                tree[to] = new NodeInfo();
            }
            tree[to].previous.Add(from);

            text.Append(string.Format("{0}{1} -> {2};\n", Tab(), GetId(from), GetId(to)));
        }

        /// <summary>
        /// Opens a DOT subgraph named cluster_&lt;id&gt; so Graphviz draws a frame around a
        /// [Group]'s children. The doubled braces are literal braces in string.Format. It must be
        /// paired with ClusterEnd, which lowers the indent again.
        /// </summary>
        public void ClusterBegin(GameObject node)
        {
            text.Append(string.Format("{0}subgraph cluster_{2}\n{0}{{{0}\t\n{1}label=\"{3}\";\n", Tab(), Tab(1), GetId(node), node.name));
            tabOffset++;
        }

        public void ClusterEnd()
        {
            tabOffset--;
            text.Append(string.Format("{0}}}\n", Tab()));
        }

        /// <summary>
        /// nextNode is where control goes once this subtree is done. Task, Trigger, Action and Init
        /// nodes end the recursion and only link to it. Other nodes act as containers: under a
        /// [Selector], every child gets an edge from the selector and continues to the selector's
        /// own nextNode, which makes a branch point. Otherwise the children form a sequence.
        /// Example: group G with children "1 A [Task]" and "2 B [Task]", followed by X, yields G→1,
        /// 1→2, 2→X.
        /// </summary>
        private void Process(GameObject node, GameObject nextNode)
        {
            if (IsTask(node) || IsTrigger(node) || IsAction(node) || IsInit(node))
            {
                if (nextNode != null)
                {
                    Link(node, nextNode);
                }
                return;
            }

            if (IsGroup(node))
            {
                ClusterBegin(node);
            }

            var children = new List<GameObject>();
            foreach (Transform child in node.transform)
            {
                children.Add(child.gameObject);
            }
            // Util.CompareNatural on the names decides the order of the route, not the order in
            // the Transform.
            children.Sort ((GameObject a, GameObject b) => Util.CompareNatural(a.name, b.name));

            for (var i = 0; i < children.Count; ++i)
            {
                var child = children[i];
                // The last child gets no sibling; it falls through to the container's nextNode.
                var next = i >= children.Count - 1 ? null : children[i + 1];

                // Set at the very first iteration of the root's loop, before any recursion, so it
                // is always the root's first sorted child.
                if (firstNode == null) firstNode = child;

                Node(child);

                if (IsSelector(node))
                {
                    Link(node, child);
                    Process(child, nextNode);
                }
                else
                {
                    // The parent→first-child edge is skipped only for the entry node, which has no
                    // predecessor; this is also why the root itself never needs a tree entry.
                    var isFirstNode = (firstNode == child);
                    if (i == 0 && !isFirstNode)
                    {
                        Link(node, child);
                    }
                    Process(child, next != null ? next : nextNode);
                }
            }

            if (IsGroup(node))
            {
                ClusterEnd();
            }

            // An empty container passes control straight on, so the walk does not stop at it.
            if (children.Count == 0 && nextNode != null)
            {
                Link(node, nextNode);
            }
        }
    }

    /// <summary>
    /// Set from Time.time in Init; spentTime and AutoBalance measure elapsed mission time from it.
    /// </summary>
    public float startTime { get; protected set; }

    public float spentTime { get { return Time.time - startTime; } }

    /// <summary>
    /// Goes negative once spentTime passes mission.duration.
    /// </summary>
    public float leftTime { get { return mission.duration - spentTime; } }

    public float timeLimit { get; set; }

    public float timeLimitStart { get; set; }

    public float timeLimitEnd { get { return timeLimitStart + timeLimit; } }

    /// <summary>
    /// Measured against the current Time.time; negative after the limit has run out.
    /// </summary>
    public float timeLimitLeft { get { return timeLimitEnd - Time.time; } }

    public static bool IsSuccess(Mission1.ExitReason reason)
    {
        return reason == Mission1.ExitReason.Success;
    }

    public static bool IsFailure(Mission1.ExitReason reason)
    {
        // Matches on the enum member's name, so every ExitReason whose name begins with "Failure"
        // counts, and neither Success nor UserQuit does.
        return reason.ToString ().StartsWith ("Failure");
    }

    /// <summary>
    /// When set, PickNextNode steers branches towards this node, and ProceedToNextTask passes
    /// earlier nodes without activating them, except [Init] nodes and ancestors of startWith. It is
    /// cleared once the node is reached.
    /// </summary>
    public GameObject startWith;
    public string startWithMission = string.Empty;
    [NonSerialized]
    public MissionData mission;
    [NonSerialized]
    public Difficulty difficulty = Difficulty.Normal;

    /// <summary>
    /// Adjacency map from TreeProcessor. It still holds entries for objects destroyed later in
    /// Init, which Unity then reports as null.
    /// </summary>
    private Dictionary<GameObject, TreeProcessor.NodeInfo> tree;
    /// <summary>
    /// startWith plus every ancestor, filled once in Init and used to filter branches.
    /// </summary>
    private HashSet<GameObject> parentsOfStart = new HashSet<GameObject>();
    private GameObject firstNode;
    private Task currentTask;
    private bool finished;
    private Mission1.ExitReason exitReason;
    private MissionConfig config;
    /// <summary>
    /// The ordered nodes the run visits, including containers. ProceedToNextTask steps through it
    /// by index.
    /// </summary>
    private List<GameObject> missionRoute = new List<GameObject>();
	private bool mRestart;

    /// <summary>
    /// -1 means "not computed yet"; AutoBalance fills all three on its first call and keeps them
    /// for the rest of the run.
    /// </summary>
    private float predictedDps = -1;
    private float modCap = -1;
    private float modCapLow = -1;

    public MissionConfig Config { get { return config; } }

    /// <summary>
    /// False while MissionStartingShow runs and true otherwise.
    /// </summary>
    public bool canQuit { get; private set; }

    public Mission()
    {
    }

    public bool IsFinished()
    {
        return finished;
    }

    [NonSerialized]
    public List<WaveData> waves;
    [NonSerialized]
    public int stage;
    /// <summary>
    /// Computed on first use and kept, so later changes to mission or difficulty do not affect
    /// them.
    /// </summary>
    private int? _powerPenalty;
    private int? _suitPenalty;

    void Awake()
    {
        LogTo("Mission.Base");
    }

    void OnDestroy()
    {
    }

    /// <summary>
    /// Sets up the run in a fixed order. It picks the mission and hides the whole hierarchy, so
    /// only ActivateNode makes nodes live. It then builds and fixes the route, prunes it, destroys
    /// what is off it, picks tagged objects, and finally starts the first task. waves must already
    /// be assigned before this runs, because stage pruning reads it.
    /// </summary>
    public void Init()
    {
        startTime = Time.time;
        canQuit = true;

		// A mission chosen by the app wins. Otherwise the mission whose scene_name matches the
		// loaded level is used, with "*" entries as the fallback; among several matches, the
		// lowest id wins.
		mission = Main.Instance.AppGame.lastMission;
		if (mission == null)
		{
			var missions = Main.Instance.Data.missions.Where (p => p.Value.scene_name == Application.loadedLevelName);
			if (!missions.Any())
			{
				missions = Main.Instance.Data.missions.Where (p => p.Value.scene_name == "*");
			}
            mission = missions.Select (p => p.Value).OrderBy (m => m.id).FirstOrDefault();
		}

        print (string.Format ("mission is '{0}', type: '{1}'", mission.id, mission.type));

        // Registers mission and difficulty with the app before the hierarchy is touched.
        difficulty = Main.Instance.AppGame.lastDifficulty;
        Main.Instance.AppGame.SetCurrentMission(mission, difficulty);

        // Every object under the root starts inactive; later only ActivateNode turns route nodes
        // on.
        Util.DoForHierarchy(gameObject, false, node =>
        {
            node.SetActive(false); return true;
        });

        // Init nodes from root gameobject
        var treeProcessor = new TreeProcessor();
        // The same pass also builds DOT text, which is not used here.
        treeProcessor.GenerateTree(gameObject, out tree, out firstNode);

        // A node has one parent, so this queue only ever walks the single chain from startWith up
        // to the top.
        if (startWith != null)
        {
            var q = new Queue<GameObject>();
            q.Enqueue(startWith);
            while (true)
            {
                if (q.Count == 0)
                {
                    break;
                }
                var node = q.Dequeue();
                parentsOfStart.Add(node);
                if (Util.GetParent(node) != null)
                {
                    q.Enqueue(Util.GetParent(node));
                }
            }
        }

        // Every branch point is resolved once, here, so the route is fixed for the whole run;
        // Restart reuses it.
        var curNode = firstNode;
        while (true)
        {
            missionRoute.Add(curNode);
            var nextNode = PickNextNode(curNode);
            if (nextNode == null)
            {
                break;
            }
            curNode = nextNode;
        }

        {
            // Both tests look at components anywhere under a [Task] node, including inactive ones.
            Func<GameObject, bool> IsCutScene = (GameObject node) => IsTask(node) && node.GetComponentsInChildren<CutScene>(true).Any();
            Func<GameObject, bool> IsKillEnemies = (GameObject node) => IsTask(node) && node.GetComponentsInChildren<KillEnemies>(true).Any();

            // finding all cutscene nodes
            var nodeStages = new Dictionary<GameObject, List<int>>();
            // Stage numbering. A KillEnemies task sets skipStageChange, and the next KillEnemies,
            // or the next cutscene without "*" in its name, raises the stage first. Example route:
            // CutScene A, Kill B, CutScene C, Kill D, Kill E gives stages 1, 1, 2, 2, 3. A "*"
            // cutscene right after a kill stays in the kill's stage and leaves the flag set.
            var curStage = 1;
            var skipStageChange = false;
            foreach (var node in new List<GameObject>(missionRoute))
            {
                bool addedToDicts = false;
                if (IsCutScene(node))
                {
                    if (skipStageChange && !node.name.Contains("*"))
                    {
                        curStage++;
                        skipStageChange = false;
                    }
                    addedToDicts = true;
                }
                if (IsKillEnemies(node))
                {
                    if (skipStageChange)
                    {
                        curStage++;
                        skipStageChange = false;
                    }

                    addedToDicts = true;

                    skipStageChange = true;
                }

                var stages = new List<int>() { curStage };

                // A name carrying "(", "->" and ")" overrides the stage list. The text after the
                // first "(" is split on all three markers and the first two pieces are parsed as
                // integers, so "Intro (1->2)" gives stages [1, 2]. int.Parse throws on anything
                // that is not a number.
                var rangeTags = new[] { "(", "->", ")" };
                if (rangeTags.All (s => node.name.Contains(s)))
                {
                    var tag = Util.Split (node.name, rangeTags.Take (1).ToArray ()) [1];
                    var arr = Util.Split (tag, rangeTags);
                    stages = arr.Take(2).Select (s => int.Parse (s)).ToList();
                }

                // Only cutscene and KillEnemies tasks are recorded.
                if (addedToDicts)
                {
                    nodeStages[node] = nodeStages.ContainsKey(node) ? nodeStages[node].Concat(stages).ToList() : stages.ToList();
                }
            }

            // selecting nodes for removing; checking if it has stages referenced in waves
            Func<GameObject, List<int>, bool> shouldRemove = (GameObject node, List<int> stages) =>
            {
                // each stage should have wave
                if (stages.Any(st => !waves.Any(w => w.stage == st)))
                {
                    return true;
                }
                // stages between [0] and [1] shouldn't have waves
                if ((stages.Count() >= 2) && (stages[1] - stages[0] > 1) && Enumerable.Range(stages[0] + 1, stages[1] - stages[0] - 1).Any(st => waves.Any(w => w.stage == st)))
                {
                    return true;
                }
                return false;
            };

            var removed = nodeStages.Where(p => shouldRemove(p.Key, p.Value)).Select(p => p.Key).ToList();

            // Despite its name, this list holds the route minus the removed nodes, and it becomes
            // the new route.
            var nodesToDestroy = missionRoute.Except(removed).ToList();

            // if no cutscene is left before the first KillEnemies, bring back the cutscene leading into its stage
            if (nodesToDestroy.Any(n => IsKillEnemies(n)) && nodesToDestroy.TakeWhile(n => !IsKillEnemies(n)).All(n => !IsCutScene(n)))
            {
                var firstKillEnemies = nodesToDestroy.First(n => IsKillEnemies(n));
                var prevCutScene = missionRoute.TakeWhile(n => n != firstKillEnemies).FirstOrDefault(n => IsCutScene(n) && nodeStages[n].Count >= 2 && nodeStages[n][1] == nodeStages[firstKillEnemies][0]);
                nodesToDestroy = missionRoute.Except(removed.Except(new List<GameObject>() { prevCutScene })).ToList();
            }

            missionRoute = nodesToDestroy;
        }

        // Ancestors of route nodes are kept so the objects stay attached to their parents.
        var missionRouteHash = new HashSet<GameObject>(missionRoute);
        // add GameObject parents
        foreach (var node in missionRoute)
        {
            for (var p = node; p != null; p = Util.GetParent(p))
            {
                if (!missionRouteHash.Contains(p))
                {
                    missionRouteHash.Add(p);
                }
            }
        }
        // remove other nodes
        foreach (var p in tree)
        {
            var node = p.Key;
            // DestroyImmediate removes objects at once, so the hierarchy walks below no longer see
            // them. The null check also skips entries already destroyed with an ancestor, since
            // Unity reports those as null.
            if (node != null && !missionRouteHash.Contains(node))
            {
                DestroyImmediate(node);
            }
        }

        // Marks pickup objects for the tag picking below. A name equal to a key, or starting with
        // the key plus a space, gets " {Tag:<value>}" appended. For example, "BonusBox 3" becomes
        // "BonusBox 3 {Tag:Bonus}". A name that already has the tag is left alone, so running this
        // twice adds nothing.
        missionRoute.ForEach(node => 
        Util.DoForHierarchy(node, n => 
        {
            foreach (var p in CustomTags())
            {
                var tagValue = p.Key;
                var tagName = "{Tag:" + p.Value + "}";
                if (n.name.IndexOf(tagName) >= 0)
                {
                    continue;
                }
                if (n.name == tagValue || n.name.StartsWith(tagValue + " "))
                {
                    n.name = n.name + " " + tagName;
                }
            }
            return true;
        }));

        var uniqueNodes = new Dictionary<string, List<GameObject>>();

        HashSet<GameObject> missionRouteFull = new HashSet<GameObject>();
        foreach (var node in missionRoute)
        {
            Util.DoForHierarchy(node, n => missionRouteFull.Add(n));
        }

        // Groups every object under the route by the text between "{Tag:" and the next "}";
        // objects with the same tag compete below.
        foreach (var node in missionRouteFull)
        {
            if (node.name.Contains("{Tag:"))
            {
                var tag = Util.Split(Util.Split(node.name, "{Tag:")[1], "}")[0];
                if (!uniqueNodes.ContainsKey(tag))
                {
                    uniqueNodes.Add(tag, new List<GameObject>());
                }
                uniqueNodes[tag].Add(node);
                log.Debug(node, "found unique node '{0}', name '{1}'", node.name, tag);
            }
        }

        var nodesByTags = new Dictionary<string, List<GameObject>>();
        foreach (var p in uniqueNodes)
        {
            var name = p.Key;
            var nodes = p.Value;
            // AmountForTag sets how many objects of each tag survive.
            var amount = AmountForTag(name, mission, difficulty);
            var chosenNodes = new List<GameObject>();
            // A {Weight:w} marker gives the object weight 1/w, and others get 1, so a larger
            // Weight makes an object less likely here. Example: Weight:4 gives 0.25 against 1 for
            // an unmarked object. A weight that cannot be parsed falls back to 1.
            var dict = nodes.ToDictionary(obj => obj, obj => obj.name.Contains("{Weight:") && float.TryParse(Util.Split(Util.Split(obj.name, "{Weight:")[1], "}")[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var weight) ? 1 / weight : 1);
            // Picks without replacement, stopping early when candidates run out, so a tag with
            // fewer objects than its amount keeps them all.
            for (var j = 0; j < amount; ++j)
            {
                if (dict.Count == 0)
                {
                    break;
                }
                var node = Util.RandomByWeights(dict);
                dict.Remove(node);
                chosenNodes.Add(node);
            }
            log.Info("from {0} unique nodes '{1}' picked {2}: {3}", nodes.Count, name, chosenNodes.Count, chosenNodes.Implode(" and ", k => "'" + k.name + "'"));
            nodesByTags[name] = new List<GameObject>(chosenNodes);

            // Each object not picked has its whole subtree taken out of missionRoute, so
            // ProceedToNextTask never reaches it. It is then destroyed with the deferred Destroy.
            foreach (var node in nodes)
            {
                if (chosenNodes.Contains(node))
                {
                    continue;
                }
                Util.DoForHierarchy(node, sub =>
                {
                    if (missionRoute.Contains(sub))
                    {
                        missionRoute.Remove(sub);
                    }
                    return true;
                });

                Destroy(node);
            }
        }

        // find config from nodes
        config = gameObject.GetComponent<MissionConfig>();
        if (!config)
        {
            config = gameObject.AddComponent<MissionConfig>();
        }
        missionRoute.ForEach(node => 
        Util.DoForHierarchy(node, false, n => 
        {
            MissionConfig cfg = n.GetComponent<MissionConfig>();
            if (cfg)
            {
                config.spawnStatics = cfg.spawnStatics;
            }
            return false;
        }));

        // IsRobotMission always returns false, so in practice this runs only for onslaught
        // missions. It destroys every DestructibleObject and DestructibleBox that does not belong
        // to a PlayerCover under this mission.
        if (IsRobotMission() || mission.IsOnslaught())
        {
            Util.FindObjectsOfType<DestructibleObject>().Concat<Destructible>(Util.FindObjectsOfType<DestructibleBox>()).Where(d => !GetComponentsInChildren<PlayerCover>(true).Any(c => c.GetDestructibles().Contains(d))).ToList().ForEach(d => d.InstantDestroy ());
        }

        gameObject.AddComponent<MissionLog>();
        gameObject.AddComponent<MissionScore>();

        Main.Instance.Events.onMissionStarted.Invoke(mission);
        GameAnalytics.LogMissionStarted(mission);

        // Listeners hear about the start before the first task is activated.
        ProceedToNextTask();
    }

	public void PreWarmSpawn()
	{
	}

    /// <summary>
    /// Returns null at a dead end and the single successor when there is only one. Otherwise it
    /// reads the brace conditions in each candidate's name. Candidates whose conditions all hold
    /// are preferred over candidates without conditions, and candidates with a failed condition are
    /// dropped. The choice is then narrowed towards startWith when that is set, and one is drawn by
    /// weight.
    /// </summary>
    GameObject PickNextNode(GameObject node)
    {
        if (tree[node].next.Count == 0)
        {
            return null;
        }

        GameObject pickedNode;
        if (tree[node].next.Count > 1)
        {
            // select based on 'Type' & 'Mission' conditions matching
            var suitNodes = new Dictionary<GameObject, float>();
            var avoidNodes = new Dictionary<GameObject, float>();

            foreach (var child in tree[node].next)
            {
                // check all supported conditions
                bool checkType = true;
                bool checkMission = true;
                bool checkLevel = true;
                bool checkFlag = true;
                float weightFactor = 1;

                // A Type, Mission or Flag marker starts its check as failed, so only a matching
                // value further down makes the candidate eligible.
                if (child.name.Contains("{Type:"))
                {
                    checkType = false;
                }
                if (child.name.Contains("{Mission:"))
                {
                    checkMission = false;
                }
                if (child.name.Contains("{Flag:"))
                {
                    checkFlag = false;
                }
                // Splitting on both braces puts the brace contents at odd indices. "Path
                // {Type:survival}{Weight:2}" yields five pieces with "Type:survival" and
                // "Weight:2" at 1 and 3. An even count means unbalanced braces, and the candidate
                // is skipped.
                var parts = Util.Split(child.name, "{", "}");
                if (parts.Length % 2 != 1)
                {
                    log.Error(child, "unparsable: '{0}'", child.name);
                    continue;
                }
                bool nodesFound = false;
                for (int part = 1; parts.Length > 1 && part < parts.Length; part += 2)
                {
                    var condition = parts[part];
                    if (Util.TryRemovePrefix(ref condition, "Type:"))
                    {
                        nodesFound = true;
                        if (condition == mission.type)
                        {
                            checkType = true;
                        }
                    }
                    else if (Util.TryRemovePrefix(ref condition, "Mission:"))
                    {
                        nodesFound = true;
                        if (condition == mission.id)
                        {
                            checkMission = true;
                        }
                    }
                    else if (Util.TryRemovePrefix(ref condition, "Level"))
                    {
                        nodesFound = true;
                        int value;

                        string op = null;
                        foreach (var o in new[] { "<=", ">=", "<", ">" })
                        {
                            if (Util.TryRemovePrefix(ref condition, o))
                            {
                                op = o;
                                break;
                            }
                        }
                        if (op == null)
                        {
                            log.Error(child, "unknown operation: '{0}'", condition);
                            continue;
                        }
                        if (!int.TryParse(condition, out value))
                        {
                            log.Error(child, "unparsable level: '{0}'", condition);
                            continue;
                        }
                        var level = Main.Instance.PlayerInfo.stats.level;
                        // The candidate fails when the player's level does not satisfy the
                        // comparison. Example: {Level>=5} at level 3 sets checkLevel to false.
                        if ((op == "<=" && level > value) || (op == ">=" && level < value) || (op == "<" && level >= value) || (op == ">" && level <= value))
                        {
                            checkLevel = false;
                        }
                    }
                    else if (Util.TryRemovePrefix(ref condition, "Flag:"))
                    {
                        nodesFound = true;
                    }
                    else if (Util.TryRemovePrefix(ref condition, "Weight:"))
                    {
                        // Used as given here, unlike the tag picking in Init, which inverts it. A
                        // weight that cannot be parsed is logged, and weightFactor is left at 0 by
                        // TryParse.
                        if (!float.TryParse(condition, NumberStyles.Float, CultureInfo.InvariantCulture, out weightFactor))
                        {
                            log.Error(child, "unparsable weight: '{0}'", condition);
                        }
                    }
                    else if (Util.TryRemovePrefix(ref condition, "Tag:"))
                    {
                        continue;
                    }
                    else
                    {
                        log.Error(child, "unknown condition: '{0}'", condition);
                        continue;
                    }
                }

                // Suitable candidates with at least one Type, Mission, Level or Flag condition go
                // to suitNodes, and the ones with none go to avoidNodes.
                var suit = checkType && checkMission && checkLevel && checkFlag;

                if (suit)
                {
                    (nodesFound ? suitNodes : avoidNodes)[child] = weightFactor;
                }

                log.Debug(child, "{0} '{1}' (weight {2})", suit ? "suits" : "avoiding", child.name, weightFactor);
            }

            // Unconditional candidates are used only when no conditional candidate qualified.
            var availNodes = suitNodes.Count > 0 ? suitNodes : avoidNodes;

            // narrow the choices down to the way leading to startWith
            {
                var filteredNodes = new Dictionary<GameObject, float>(availNodes);

                // Keeps only candidates on the way up from startWith.
                if (startWith != null)
                {
                    // filter only parents of startWith
                    foreach (var p in availNodes)
                    {
                        if (!parentsOfStart.Contains(p.Key))
                        {
                            filteredNodes.Remove(p.Key);
                        }
                    }
                }
                if (filteredNodes.Count > 0)
                {
                    if (availNodes.Count != filteredNodes.Count)
                    {
                        log.Debug(node, "dropped {0} choices due to start-with", availNodes.Count - filteredNodes.Count);
                    }
                    availNodes = filteredNodes;
                }
                else
                {
                    // select nodes directly pointing to startWith
                    filteredNodes.Clear();
                    foreach (var child in tree[node].next)
                    {
                        if (parentsOfStart.Contains(child))
                        {
                            filteredNodes.Add(child, 1);
                        }
                    }
                    if (filteredNodes.Count > 0)
                    {
                        if (availNodes.Count != filteredNodes.Count)
                        {
                            log.Debug(node, "dropped {0} choices due to start-with, while ignoring conditions", availNodes.Count - filteredNodes.Count);
                        }
                        availNodes = filteredNodes;
                    }
                }
            }

            pickedNode = Util.RandomByWeights(availNodes);
            log.Debug(node, "picked randomly next '{0}' from {1} choices", pickedNode.name, availNodes.Count);
        }
        else
        {
            pickedNode = tree[node].next[0];
        }
        return pickedNode;
    }

    /// <summary>
    /// Starts from the current task's node, or from firstNode when there is none, as at the start
    /// or after Restart. It moves along missionRoute, activating nodes until it activates a task.
    /// Nodes before startWith are passed without activation, unless they are [Init] nodes or
    /// ancestors of startWith. At the end of the route it sets currentTask to null and returns
    /// without raising onTaskChanged.
    /// </summary>
    void ProceedToNextTask()
    {
        var node = (currentTask ? currentTask.gameObject : null);
        while (true)
        {
            if (node == null)
            {
                node = firstNode;
            }
            else
            {
                // While skipping towards startWith, passed nodes were never activated, so only
                // [Init] nodes are deactivated.
                if (startWith == null || IsInit(node))
                {
                    DeactivateNode(node);
                }
                // IndexOf returns -1 for a node not on the route, which restarts from index 0.
                var index = missionRoute.IndexOf(node);
                var nextNode = index + 1 >= missionRoute.Count ? null : missionRoute[index + 1];
                if (nextNode == null)
                {
                    log.Debug(node, "leaving last node '{0}'", node);
                    currentTask = null;
                    return;
                }
                log.Info(nextNode, "going from '{0}' to '{1}'", node.name, nextNode.name);
                node = nextNode;
            }

            // Clearing startWith before the check below means the start node itself is activated,
            // and everything after it follows the normal path.
            if (startWith == node)
            {
                startWith = null;
                log.Info("starting mission with '{0}'", node.name);
            }

            // currentTask follows every task passed, including skipped ones, so the next call
            // continues from the last task seen.
            if (node.GetComponent<Task>())
            {
                currentTask = node.GetComponent<Task>();
            }

            // FindCustomUpwards succeeds when node is startWith or one of its ancestors, so
            // containers leading to the start node are switched on.
            if (startWith == null || IsInit(node) || Util.FindCustomUpwards(startWith, p => p == node) != null)
            {
                ActivateNode(node);

                if (IsTask(node))
                {
                    log.Info(node, "current task is '{0}'", node.name);
                    break;
                }
            }
            else if (startWith != null)
            {
                log.Info(node, "skipping '{0}'", node.name);
            }
        }

        Main.Instance.Events.onTaskChanged(currentTask);
    }

    /// <summary>
    /// Turns the node on. Task, Action, Trigger and Init nodes also get their subtree activated.
    /// All except triggers then get OnActivate broadcast, which requires a receiver. Tasks also get
    /// OnStarted, which has no such requirement.
    /// </summary>
    void ActivateNode(GameObject node)
    {
        node.SetActive(true);
        if (IsAction(node) || IsTask(node) || IsTrigger(node) || IsInit(node))
        {
            Util.DoForHierarchy(node, false, subNode =>
            {
                subNode.SetActive(true);
                return true;
            });
            if (!IsTrigger(node))
            {
                node.BroadcastMessage("OnActivate");
            }
        }

        if (IsTask(node))
        {
            node.SendMessage("OnStarted", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Tasks are told OnFinished before going inactive. Actions are switched off silently.
    /// Triggers, [Init] nodes and containers stay active.
    /// </summary>
    void DeactivateNode(GameObject node)
    {
        if (IsTask(node))
        {
            node.BroadcastMessage("OnFinished");
        }
        if (IsTask(node) || IsAction(node))
        {
            node.SetActive(false);
        }
    }

    /// <summary>
    /// Lets the task's objects react through OnTaskPostCompleted first. The mission then ends when
    /// the wave stages are used up or the route is.
    /// </summary>
    void OnTaskCompleted()
    {
        log.Info(currentTask, "task '{0}' completed", currentTask.name);

        currentTask.BroadcastMessage("OnTaskPostCompleted", SendMessageOptions.DontRequireReceiver);

        // check if the mission is finished:
        if (stage != 0 && !waves.Any(w => w.stage > stage))
        {
            MissionCompleted();
            return;
        }

        ProceedToNextTask();

        // A null currentTask after advancing means ProceedToNextTask ran off the end of the route.
        if (currentTask == null)
        {
            MissionCompleted();
        }
    }

    void OnTaskFailed(Mission1.ExitReason reason)
    {
        MissionFailed(reason);
    }

    /// <summary>
    /// Overlays are hidden for characters that are not Human. Any friendly death fails the mission,
    /// and the reason tells the player apart from allies.
    /// </summary>
    void OnCharacterDead(Character character)
    {
        if (!(character is Human))
        {
            Main.Instance.Visual.HideOverlaysCharacter(character);
        }
        if (character.IsFriend ())
        {
            // player or a friendly character is dead
            MissionFailed(character is Player ? Mission1.ExitReason.FailurePlayerKilled : Mission1.ExitReason.FailureFriendKilled);
        }
    }

    public void ReportAction(WaitForAction.Type type)
    {
        ReportAction(type, string.Empty);
    }

    /// <summary>
    /// Does nothing when no task is running.
    /// </summary>
    public void ReportAction(WaitForAction.Type type, string argument)
    {
        if (currentTask != null)
        {
            currentTask.ReportAction(type, argument);
        }
    }

    /// <summary>
    /// Builds an id from the text before the first ")" in each name, from the task up to, but not
    /// including, the object holding the Mission component, joined by "-". Example: task "2) Fight"
    /// inside "1) Intro" gives "1-2".
    /// </summary>
    string TaskIdFromNode(GameObject task)
    {
        var res = string.Empty;
        for (var node = task; (node != null) && (node.GetComponent<Mission>() == null); node = Util.GetParent(node))
        {
            res = Util.Split(node.name, ")")[0] + (node != task ? "-" : string.Empty) + res;
        }
        return res;
    }

    /// <summary>
    /// Generates waves from the mission's numbers, writing defaults back into the MissionData for
    /// empty or invalid fields. Each stage is split into waves of at most enemiesOnScreen minus the
    /// enemies allowed to stay from earlier waves, until enemiesPerStage have been spawned.
    /// Example: 10 per stage, 3 on screen, killPercent 100 gives four waves of 3, 3, 3 and 1.
    /// </summary>
    List<WaveData> AutoWaves(MissionData mission)
    {
        if (mission.stages == string.Empty)
        {
            mission.stages = "1";
        }
        if (mission.enemiesVariety == string.Empty)
        {
            mission.enemiesVariety = "medium";
        }
        if (mission.killPercent <= 0 || mission.killPercent > 100)
        {
            mission.killPercent = 100;
        }
        if (mission.enemiesPerStage <= 0)
        {
            mission.enemiesPerStage = 10;
        }
        if (mission.enemiesOnScreen <= 0)
        {
            mission.enemiesOnScreen = 3;
        }

        var res = new List<WaveData>();
        // int.Parse throws if a stages entry is not a number.
        var stages = Util.HumanListToList(mission.stages).Select(s => int.Parse(s)).ToList();
        var varieties = Util.HumanListToList(mission.enemiesVariety);
        var varietyOrder = Enumerable.Range(0, varieties.Count()).ToList();

        // counter runs across all stages, and the order is reshuffled each time it enters a new
        // block of varieties.Count. Example: with three varieties, enemies 0–2 use one shuffle and
        // 3–5 the next, so each block uses every variety once. The -1 start forces the first
        // shuffle.
        var varietyChanged = -1;
        var counter = 0;
        foreach (var stage in stages)
        {
            var enemiesLeft = (float)mission.enemiesPerStage;
            int totalStageEnemies = 0;
            var chunk = 1;
            while (enemiesLeft > 0)
            {
                var spawn = new Dictionary<string, int>();
                int enemiesPicked;
                for (enemiesPicked = 0; enemiesPicked < mission.enemiesOnScreen - totalStageEnemies && enemiesLeft > 0; enemiesLeft--, enemiesPicked++)
                {
                    if (varietyChanged != (counter / varieties.Count()))
                    {
                        varietyOrder.Shuffle();
                        varietyChanged = counter / varieties.Count();
                    }
                    var enemy = varieties[varietyOrder[counter++ % varieties.Count]];
                    spawn[enemy] = 1 + (spawn.ContainsKey(enemy) ? spawn[enemy] : 0);
                }
                var qte = spawn.Values.Sum();
                // Hostages join only the first wave of each stage. They are added after qte is
                // taken, so they do not count towards enemies on screen or informants.
                if (mission.hostagesPerStage != 0 && chunk == 1)
                {
                    spawn["hostage"] = mission.hostagesPerStage;
                }
                var wave = new WaveData {
                    id = res.Count().ToString(),
                    mission = mission.id, 
                    stage = stage, 
                    wave = chunk, 
                    spawn = string.Join(", ", spawn.Select(e => e.Value + " " + e.Key).ToArray()),
                    enemiesLeft = totalStageEnemies = Mathf.CeilToInt((qte + totalStageEnemies) * (1 - mission.killPercent / 100)),
                    nextCond = string.Empty,
                    timeLimit = mission.IsSurvival() ? (stage == stages.First() && chunk == 1 ? mission.durationTotal : 0) : chunk == 1 ? Mathf.CeilToInt(mission.durationTotal / stages.Count()) : 0,
                    intensity = string.Empty,
                    informants = Util.RoundToIntProb(qte * mission.informantsPercent / 100),
                };
                res.Add(wave);

                chunk++;
            }
            // The last wave of a stage must be cleared completely.
            res.Last().enemiesLeft = 0;
        }

        return res;
    }

    /// <summary>
    /// Capped at 3 to match DifficultySteps; Penalty uses whichever of power and suit is larger.
    /// </summary>
    private int PowerPenalty()
    {
        if (!_powerPenalty.HasValue)
        {
            _powerPenalty = Mathf.Min((int)MissionRecommendations.DifficultyPower(mission, difficulty), 3);
        }

        return _powerPenalty.Value;
    }

    private int SuitPenalty()
    {
        if (!_suitPenalty.HasValue)
        {
            // The suit penalty applies only when the mission strictly requires a costume;
            // otherwise it is 0.
            if (mission.isNeedCostumeStrict)
            {
                _suitPenalty = Mathf.Min((int)MissionRecommendations.DifficultySuit(mission, difficulty), 3);
            }
            else
            {
                _suitPenalty = 0;
            }
        }

        return _suitPenalty.Value;
    }

    private int Penalty()
    {
        return Mathf.Max(PowerPenalty(), SuitPenalty());
    }

    private int DifficultySteps()
    {
        return 3;
    }

    /// <summary>
    /// Scales an incoming damage value so that real damage per second moves towards a predicted
    /// rate. The first call computes the predicted rate and the caps. Each call then compares it
    /// with real damage totals, and the ratio is clamped between 1/Cap(modCapLow) and Cap(modCap).
    /// Example: predicted 10, real 5, capped at 1.5, gives a factor of 1.5.
    /// </summary>
    public float AutoBalance(float damage)
    {
        if (predictedDps == -1)
        {
            // The penalty is clamped into the table range and picks the share of duration cut. The
            // prediction spreads player health plus the hit points of player-cover destructibles
            // over the remaining time.
            var cutFactor = MissionOption.durationPenalties[Mathf.Clamp(Penalty(), 0, MissionOption.durationPenalties.Count - 1)];
            var countedDuration = mission.duration * (1 - cutFactor);
            var coveredDps = gameObject.GetComponentsInChildren<Cover>(true).OfType<PlayerCover>().SelectMany(c => c.GetDestructibles().Select(d => d.maxHitPoints));
            var optimumDamage = Scene.Player.healthTotal + coveredDps.Sum();
            predictedDps = (optimumDamage) / countedDuration;
            var capTotal = MissionOption.modCapFrom;
            var capLeft = MissionOption.modCapTo;
            // Splits the span from modCapFrom to modCapTo into three steps. Penalty 0 uses
            // modCapFrom and penalty 3 uses modCapTo.
            var capStep = (capLeft - capTotal) / DifficultySteps();
            modCap = capTotal + capStep * Penalty();
            modCapLow = MissionOption.modCapLow;
        }

        // Caps open gradually over the first 10% of mission duration. Example: at 5% elapsed, a
        // cap of 2 acts as 1.5; from 10% on it acts as 2.
        Func<float, float> Cap = (float cap) => Mathf.Lerp(1, cap, Mathf.Clamp01((spentTime / mission.duration) / 0.1f));
        // With no time elapsed or no damage recorded, the factor is 1.
        Func<float> RealDps = () => spentTime != 0 ? (((Scene.Hive.realDamage + Scene.Hive.realDamageCover) / spentTime)) : 0;
        Func<float> DamageModUncapped = () => RealDps() != 0 ? predictedDps / RealDps() : 1;

        Func<float> DamageMod = () => Mathf.Clamp(DamageModUncapped(), 1 / Cap(modCapLow), Cap(modCap));
        damage *= DamageMod();

        return damage;
    }

    /// <summary>
    /// Penalty 0 gives 1, penalty 1 gives 0.5, and higher penalties give 0.
    /// </summary>
    public float PainMod()
    {
        return Penalty() == 0 ? 1 : (Penalty () <= 1 ? 0.5f : 0f);
    }

    /// <summary>
    /// Each modifier is the entry for the current penalty, read through PeekInBounds.
    /// </summary>
    public int IntensityMod()
    {
        return MissionOption.intensityMods.PeekInBounds(Penalty());
    }

    public float HealthMod()
    {
        return MissionOption.healthMods.PeekInBounds(Penalty());
    }

    public float PreShootTimeMod(bool sniperEffect)
    {
        return (sniperEffect ? MissionOption.tSniperPreShootMod : MissionOption.tPreShootMod).PeekInBounds(Penalty());
    }

    public static string DifficultyToString(Difficulty d)
    {
        switch (d)
        {
            case Difficulty.Easy:
                return Singleton<HdLocalizationManager>.Instance.Localize("EASY");
            case Difficulty.Normal:
                return Singleton<HdLocalizationManager>.Instance.Localize("MEDIUM");
            default:
                return Singleton<HdLocalizationManager>.Instance.Localize("HARD");
        }
    }

    void StartMission(string scene)
    {
        // The scene argument is not used; this only starts the intro coroutine.
        StartCoroutine(MissionStartingShow());
    }

    /// <summary>
    /// Intro before control starts; quitting is blocked and the HUD hidden for its length. With the
    /// VR effect it pauses time and shows the player on a separate camera for 3.5 real seconds.
    /// Time spent in popups is not counted. Without it, a 0.3 s real-time wait follows a camera
    /// snap. Both paths end by restoring the HUD and allowing quit.
    /// </summary>
    IEnumerator MissionStartingShow()
    {
        canQuit = false;

        Main.Instance.Nui.hud.Show(false, this);

        Scene.Player.PlayWin(true);

        var supportVr = Main.Instance.QualitySetter.VREffect;

        if (supportVr)
        {
            TimeControl.Pause(true, TimeControl.PauseTypes.CutScene);
            var postEffects = Scene.PostEffects.PlayLevelStart();

            var originalCameraFov = Scene.MainCamera.fieldOfView;
            // A StartCamera under the current task is preferred. Otherwise one is created just in
            // front of the player, raised one unit, looking back at them.
            var stayCameraGo = Util.FindChild(currentTask, "StartCamera");
            var stayCamera = stayCameraGo ? stayCameraGo.GetComponent<CharacterCameraRotateAround>() : null;
            if (stayCamera == null)
            {
                stayCamera = Util.CreateGameObject("StartCamera").GetComponent<CharacterCameraRotateAround>();
                stayCamera.transform.position = Scene.Player.transform.position + Scene.Player.transform.forward + Vector3.up;
                stayCamera.transform.rotation = Quaternion.LookRotation(-(Scene.Player.transform.forward));
            }
            stayCamera.Play(Scene.Player);

            var playerCameraT = new GameObject("Player Camera").transform;
            playerCameraT.parent = Scene.Camera.transform;
            playerCameraT.Reset();

            var playerCamera = playerCameraT.gameObject.AddComponent<Camera>();
            playerCamera.fieldOfView = originalCameraFov;

            // The main camera stops drawing the special layer. The extra camera draws only that
            // layer, one step later and clearing depth only, so the player appears on top of the
            // scene.
            Scene.MainCamera.cullingMask &= ~(1 << Const.LayerSpecial);
            playerCamera.cullingMask = 1 << Const.LayerSpecial;

            playerCamera.clearFlags = CameraClearFlags.Depth;
            playerCamera.depth = Scene.MainCamera.depth + 0.5f;
            playerCamera.useOcclusionCulling = false;

            var cubemapCameraT = new GameObject("Cube Camera").transform;
            cubemapCameraT.parent = Scene.Camera.transform;
            cubemapCameraT.Reset();

            var cubemapCamera = cubemapCameraT.gameObject.AddComponent<Camera>();
            cubemapCamera.fieldOfView = originalCameraFov;
            // This camera renders the VR layer over white into a texture the size of the player
            // camera. When the post-process manager is enabled, the texture becomes the VR
            // effect's alternative texture.
            var cubemapTex = new RenderTexture((int)playerCamera.pixelWidth, (int)playerCamera.pixelHeight, 0, RenderTextureFormat.ARGB32);
            cubemapCamera.targetTexture = cubemapTex;
            if (Scene.PostEffects.GetComponent<PostProcessManager>().enabled) 
            {
                ((Scene.PostEffects.GetComponent<PostProcessManager>().CurrentConfiguration.GetSettings(typeof(VRPostEffect)) as VRPostEffectSettings).alternativeTexture) = cubemapTex as Texture;
            }

            cubemapCamera.cullingMask = 1 << Const.LayerVR;
            cubemapCamera.clearFlags = CameraClearFlags.SolidColor;
            cubemapCamera.backgroundColor = Color.white;
            cubemapCamera.depth = Scene.MainCamera.depth - 0.3f;
            cubemapCamera.useOcclusionCulling = false;

            // Player renderers on the dynamic or default layer move to the special layer. Their
            // old layers are saved so they can be put back after the intro.
            var olds = new Dictionary<Renderer, int>();
            var renderers = Scene.Player.gameObject.GetComponentsInChildren<Renderer>();
            for (var i = 0; i < renderers.Length; i++)
            {
                var r = renderers[i];
                if (r.gameObject.layer == Const.LayerDynamic || r.gameObject.layer == Const.LayerDefault)
                {
                    olds.Add(r, r.gameObject.layer);
                    r.gameObject.layer = Const.LayerSpecial;
                }
            }

            yield return new WaitForEndOfFrame();

            var sw = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);
            sw.Start();
            var totalSeconds = 3.50f;
            var looksAtYou = false;

            while (sw.time < totalSeconds)
            {
                // Popups wait until the screen fade is over and are tried only once.
                if (!looksAtYou && !Main.Instance.Nui.IsFading())
                { // show popups once the fade is over, not during the animation
                    TryShowAnyPopup();
                    looksAtYou = true;
                }

                // While any popup is open, the stopwatch, camera motion and post effects are
                // paused, so the 3.5 s count resumes where it stopped.
                if (Main.Instance.Nui.GetActivePopupsCount() > 0)
                {
                    postEffects.Pause();
                    stayCamera.enabled = false;
                    sw.Pause(true);

                    while (Main.Instance.Nui.GetActivePopupsCount() > 0)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    sw.Pause(false);
                    stayCamera.enabled = true;
                    postEffects.Resume();
                }

                yield return new WaitForEndOfFrame();
            }
            if (stayCamera != null)
            {
                stayCamera.Finish();
            }

            // Undoes the layer moves and extra cameras and releases the texture before unpausing.
            foreach (var p in olds)
            {
                p.Key.gameObject.layer = p.Value;
            }
            Destroy(playerCameraT.gameObject);
            Destroy(cubemapCameraT.gameObject);
            cubemapTex.Release();
            cubemapTex = null;

            TimeControl.Pause(false, TimeControl.PauseTypes.CutScene);
            Scene.Player.StopWin();
        }
        else
        {
            Scene.Player.StopWin();

            Scene.Camera.ResetOnEnableDamping();
            Scene.Camera.MomentallyMoveOnce();

            yield return new WaitForEndOfFrame();

            var waitTimer = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);
            waitTimer.Start();
            while (waitTimer.time < 0.3f)
            {
                yield return new WaitForEndOfFrame();
            }

            TryShowAnyPopup();
        }

        Main.Instance.Nui.hud.Show(true, this);
        Main.Instance.Nui.hud.PlayHudAppear();
        Main.Instance.Nui.hud.healthBar.SetBarAnimation(Scene.Player.costumeData.regenerationRate > 0);
        canQuit = true;
    }

    /// <summary>
    /// Offers a daily-hunt popup only on a daily mission. It needs the player not to own the
    /// equipped weapon and no daily mission in this tier to have been passed yet. The popup's
    /// button callback does nothing.
    /// </summary>
    void TryShowAnyPopup()
    {
        WeaponShopItem weaponPopup = null;
        
        if (mission.IsDaily() && !Main.Instance.PlayerInfo.weapons.HasWeapon(Scene.Player.inventory.weapon.data.name))
        {
            int passed, total;
            Main.Instance.PlayerInfo.missions.ProgressOf("daily", mission.tier, out passed, out total);
            if (passed == 0)
            {
                weaponPopup = Main.Instance.ShopData.GetWeaponShopItemByWeapon(Scene.Player.inventory.weapon.data.id);
            }
        }

       if (weaponPopup != null)
       {
           var itemName = Singleton<HdLocalizationManager>.Instance.Localize(weaponPopup.nameId);
           var p = DailyHuntPopup.Open();
           p.Init(Singleton<HdLocalizationManager>.Instance.LocalizeFormat("DAILY HUNT: {0}", itemName), Singleton<HdLocalizationManager>.Instance.LocalizeFormat("We give you {0} for test.", UIUtil.ToNGUIString(Color.yellow) + itemName + UIUtil.ToNGUIString(Color.white)), weaponPopup, Singleton<HdLocalizationManager>.Instance.Localize("GO FIGHT!"), UIMainButton.Style.Positive, () => {});
           weaponPopup = null;
       }
    }

    private void TutorialMissionCompleted()
    {
    }

    /// <summary>
    /// finished lets only the first outcome count; later completions, failures or quits are
    /// ignored.
    /// </summary>
    private void MissionCompleted()
    {
        if (finished)
        {
            return;
        }

        finished = true;

        exitReason = Mission1.ExitReason.Success;

        App.Instance.PlayStinger("STING_success", 4f, 0.5f, 0.5f);

        ExitMission(false);
    }

    private void MissionFailed(Mission1.ExitReason reason)
    {
        if (finished)
        {
            return;
        }

        finished = true;

        exitReason = reason;

        App.Instance.PlayStinger("STING_failure", 4f, 0.5f, 0.5f);

        ExitMission(false);
    }

    /// <summary>
    /// Unlike success or failure, a quit skips the ending show and goes straight home.
    /// </summary>
    public void QuitMission()
    {
        if (finished)
        {
            return;
        }

        finished = true;

        exitReason = Mission1.ExitReason.UserQuit;

        ExitMission();
    }

    private void ExitMission()
    {
        ExitMission(true);
    }

    /// <summary>
    /// Closes the current task, then notifies listeners through Util.ReversedCall and analytics.
    /// The immediate path returns home; the other runs MissionEndingShow, which is told whether
    /// exitReason is a failure.
    /// </summary>
    private void ExitMission(bool immediately)
    {
        if (currentTask != null)
        {
            DeactivateNode(currentTask.gameObject);
        }

        Util.ReversedCall<Action<Mission1.ExitReason, MissionData, Difficulty>>(Main.Instance.Events.onMissionFinished, f => f(exitReason, mission, difficulty));
        
        GameAnalytics.LogMissionExit(mission, exitReason);

        if (immediately)
        {
            Main.Instance.AppGame.GoToHome();
        }
        else
        {
            var failed = IsFailure(exitReason);

            StartCoroutine(MissionEndingShow(failed));
        }
    }

	/// <summary>
	/// On success, it waits for the player to take cover, keeping health at 10% or more, plays the
	/// win pose and moves the camera. In every case it waits three real seconds, shows the result
	/// popup until its animation ends, then opens the final popup. The final popup's close returns
	/// home and its restart calls Restart.
	/// </summary>
	IEnumerator MissionEndingShow(bool failed)
    {
        Main.Instance.Nui.hud.Show(false, this);

        if (!failed)
        {
            Scene.Player.minHealthPercent = 0.1f; // don't let low health regeneration slow win dance

            while (!Scene.Player.IsCoveredIn())
            {
                if (Scene.Player.IsCoveredOut())
                {
                    Scene.Player.TryCoverIn();
                }
                yield return new WaitForEndOfFrame();
            }

            Scene.Player.PlayWin(false);

            CharacterCameraLookAt.Run(Scene.Player, new Vector3(1.06f, 0.85f, 2.20f), new Vector3(-1.68f, 1.99f, -1.63f), 25.09f);
        }

        var realTime = TimeControl.realTime;
        while (TimeControl.realTime - realTime < 3.0f)
        {
            yield return new WaitForEndOfFrame();
        }


		var resultPopup = MissionResultPopup.Open();
		resultPopup.Init(failed);

		while (resultPopup.IsAnimationPlaying()) 
		{
			yield return new WaitForEndOfFrame();
		}
		resultPopup.Close ();


        var finalPopup = MissionFinalPopup.Open();
        finalPopup.Init(failed);
        finalPopup.onClose = () =>
        {
            TimeControl.Pause(false, TimeControl.PauseTypes.CutScene);
            Main.Instance.AppGame.GoToHome();
        };
        finalPopup.onRestart = () =>
        {
            Restart();
        };

        yield return null;
    }

    /// <summary>
    /// Reuses the route built in Init; no graph is rebuilt and destroyed objects stay gone.
    /// Clearing currentTask makes ProceedToNextTask begin again at firstNode. Resetting stage to 0
    /// turns off the stage check in OnTaskCompleted until stage is set again.
    /// </summary>
    public void Restart()
    {
        TimeControl.Pause(false, TimeControl.PauseTypes.CutScene);

        currentTask = null;
        finished = false;

        mRestart = true;

        stage = 0;
        Main.Instance.Events.onMissionStarted.Invoke(mission);
        GameAnalytics.LogMissionStarted(mission);

        ProceedToNextTask();
        Scene.Player.Reset();
    }

    /// <summary>
    /// A revive reopens the mission so it can end again later. Declining runs the ending show with
    /// the exitReason already recorded.
    /// </summary>
    public void OnRevived(bool revived, bool consumablePurchased)
    {
        if (revived)
        {
            finished = false;
        }
        else
        {
            ExitMission(false);
        }
    }

    /// <summary>
    /// Node roles come only from these substrings in the object name; a name can match several, and
    /// each caller decides which role wins.
    /// </summary>
    public static bool IsGroup(GameObject node)
    {
        return node.name.Contains("[Group]");
    }

    public static bool IsSelector(GameObject node)
    {
        return node.name.Contains("[Selector]");
    }

    public static bool IsTask(GameObject node)
    {
        return node.name.Contains("[Task]");
    }

    public static bool IsAction(GameObject node)
    {
        return node.name.Contains("[Action]");
    }

    public static bool IsTrigger(GameObject node)
    {
        return node.name.Contains("[Trigger]");
    }

    public static bool IsInit(GameObject node)
    {
        return node.name.Contains("[Init]");
    }

    public Task GetCurrentTask()
    {
        return currentTask;
    }

    public WaveData GetCurrentWave()
    {
        // Always null here.
        return null;
    }

    public List<Spawn> GetSpawns()
    {
        // Needs a current task; there is no fallback when none is set.
        return currentTask.GetSpawns();
    }

    public List<Cover> GetCovers(CoverFilter filter)
    {
        // An empty list when no task is running.
        return currentTask ? GetCoversForTask(currentTask, filter) : new List<Cover>();
    }

    public static List<Cover> GetCoversForTask(Task task, CoverFilter filter)
    {
        switch (filter)
        {
            case CoverFilter.All:
                return task.GetAllCovers();
			case CoverFilter.Enemy:
				return task.GetEnemyCovers();
			case CoverFilter.Player:
				return task.GetPlayerCovers();
            default:
                return task.GetAllCovers();
        }
    }

    List<Cover> prevCovers;

    /// <summary>
    /// Averages the facing of the player covers' inside points and returns a unit vector, or the
    /// zero vector when there are none. A non-empty list is also saved in prevCovers, which
    /// FightingPos reads.
    /// </summary>
    public Vector3 FightingDir()
    {
        var covers = GetCovers(Mission.CoverFilter.Player);
        prevCovers = !covers.Any() ? prevCovers : covers;
        var res = Vector3.zero;
        for (int i = 0; i < covers.Count; ++i)
        {
            res += covers[i].inside.forward;
        }
        return res.normalized;
    }

    /// <summary>
    /// Returns the centre of the covers' inside points. Once any non-empty list has been seen, the
    /// last one is used, so the position holds between tasks that have no covers. prevCovers is
    /// shared with FightingDir, so it may come from a different filter. The result is the zero
    /// vector when no covers have ever been found.
    /// </summary>
    public Vector3 FightingPos(CoverFilter filter)
    {
        var covers = GetCovers(filter);
        prevCovers = !covers.Any() ? prevCovers : covers;
        covers = prevCovers ?? covers;
        var res = Vector3.zero;
        for (int i = 0; i < covers.Count; ++i)
        {
            res += covers[i].inside.position;
        }
        return covers.Count > 0 ? res / covers.Count : res;
    }

    public bool IsRobotMission()
    {
        return false;
    }

    /// <summary>
    /// Maps an object-name prefix to the tag value Init appends in "{Tag:...}".
    /// </summary>
    static Dictionary<string, string> CustomTags()
    {
        var res = new Dictionary<string, string>();
        res.Add("AmmoBox", "Ammo");
        res.Add("BonusBox", "Bonus");
        return res;
    }

    /// <summary>
    /// "Ammo" keeps two objects; "Special", "Bonus" and every other tag keep one.
    /// </summary>
    public static int AmountForTag(string tag, MissionData data, Mission.Difficulty difficulty)
    {
        if (tag == "Special")
        {
            return 1;
        }
        else if (tag == "Ammo")
        {
            return 2;
        }
        else if (tag == "Bonus")
        {
            return 1;
        }
        else
        {
            return 1;
        }
    }
}
