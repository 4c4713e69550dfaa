/*
 * Draws a stretched connector between two upgrade node plates, sizes and rotates it to span the
 * gap, and swaps its material once either plate is upgraded. Awake finds the child widgets and
 * their named animations, and Init stores both plates and sets the starting material without
 * animating. Reposition reads both plates, so it must run after Init. On a later change to filled,
 * a fill-and-blink sequence plays and then a slow runner loop. Update also fires a fast runner
 * once per timed sweep when advanced UI animations are on.
 */
using UnityEngine;

public class UpgradeTreeBranch : NUIElement
{
    private UITexture _branch;
    private UISprite _runner;
    private UpgradeTreeNodePlate _nodeFrom;
    private UpgradeTreeNodePlate _nodeTo;
    public Material branchFullMaterial;
    public Material branchEmptyMaterial;
    private Transform _from;
    private Transform _to;
    private UIAnimation _branchFill;
    private UIAnimation _branchBlink;
    private UIAnimation _branchBlink2;
    private UIAnimationList _runnerFast = new UIAnimationList(2);
    private UIAnimationList _runnerSlow = new UIAnimationList(2);
    /// <summary>
    /// Starts false, so the first UpdateState changes the material only when an end plate is
    /// already upgraded.
    /// </summary>
    private bool _filled;
    /// <summary>
    /// Latch that lets the fast runner start at most once per cycle of the clock in Update.
    /// </summary>
    private bool _fxPlayed;
    private float _scale;
    private bool _runnerAnimationEnabled;
    
    public void Init(UpgradeTreeNodePlate from_, UpgradeTreeNodePlate to_)
    {
        _nodeFrom = from_;
        _nodeTo = to_;
        _from = from_.transform;
        _to = to_.transform;
        // Passing true gives an already-upgraded branch the full material without playing the fill
        // animation.
        UpdateState(true);
        // Read once here, so a later quality change reaches this branch only through another Init.
        _runnerAnimationEnabled = Main.Instance.QualitySetter.AdvancedUIAnimations;
    }
        
    void Awake()
    {
        GetComponent(out _branch, "Branch");
        GetComponent(out _runner, "Runner");
        _branchFill = UIAnimationUtil.GetUIAnimationById(_branch, "fill");
        _branchBlink = UIAnimationUtil.GetUIAnimationById(_branch, "blink");
        _branchBlink2 = UIAnimationUtil.GetUIAnimationById(_branch, "blink2");
        // The runner can carry several animations with the same id, and all of them are collected
        // so durations and playback cover each.
        UIAnimationUtil.GetAllUIAnimationsById(_runner, "fast", (a) => _runnerFast.Add(a));
        UIAnimationUtil.GetAllUIAnimationsById(_runner, "slow", (a) => _runnerSlow.Add(a));
    }
    
    public void Reposition()
    {
        var halfWidths = (_nodeFrom.width + _nodeTo.width) / 2f;
        // Centre distance minus both half-widths, plus 8 per unit of each plate's scale. For
        // example, centres 200 apart, widths 100 and 60 and scales 1 and 1 give 200 - 80 + 16 =
        // 136.
        var distance = Vector3.Distance(_from.localPosition, _to.localPosition) - halfWidths + 8 * (_nodeFrom.scale + _nodeTo.scale);
        // The branch art counts as 60 units long, so 136 gives a scale of about 2.27.
        _scale = distance / 60;
        cachedTransform.localScale = new Vector3(_scale, 1);
        // Counter-scales the runner so it stays 32 wide under the parent's X scale.
        _runner.cachedTransform.SetScaleX(32 / _scale);
        // Durations grow with length, which keeps the runner's speed along the branch the same for
        // short and long branches.
        _runnerFast.ForEach(a => a.duration = 0.3f * _scale);
        _runnerSlow.ForEach(a => a.duration = 0.5f * _scale);

        // Moves from the from-plate toward the to-plate by (fromWidth + distance) / 2 - fromScale
        // * 8. With the numbers above that is (100 + 136) / 2 - 8 = 110. If both plates share a
        // position, the normalized direction is zero and the branch sits on the from-plate.
        transform.localPosition = _from.localPosition + (_to.localPosition - _from.localPosition).normalized * ((_nodeFrom.width + distance) / 2 - _nodeFrom.scale * 8);
        
        transform.SetLocalZ(0);
        
        // The angle from the from-plate to the to-plate, in degrees, turns the branch about Z so
        // its X axis points at the to-plate.
        var angle = Mathf.Atan2(_to.localPosition.y - _from.localPosition.y, _to.localPosition.x - _from.localPosition.x) * Mathf.Rad2Deg;
        transform.localRotation = Quaternion.Euler(new Vector3(0, 0, angle));
    }
    
    public void UpdateState()
    {
        UpdateState(false);
    }
    private void UpdateState(bool fromInit)
    {
        var filled = _nodeFrom.state == UpgradeTreeNodePlate.State.Upgraded || _nodeTo.state == UpgradeTreeNodePlate.State.Upgraded;
        if (_filled != filled)
        {
            _branch.material = filled ? branchFullMaterial : branchEmptyMaterial;
            _filled = filled;
            // Only a change to filled after Init animates. A change back to empty just swaps the
            // material.
            if (_filled && !fromInit)
                PlayFillAnimation(0);
        }
    }
    
    public void PlayFillAnimation(float delay)
    {
        _branchFill.Play();
        _branchBlink.Play();
        // Assigned after Play, and each call replaces the previous callback. When the fill ends,
        // blink gives way to blink2 and the slow runner starts.
        _branchFill.onFinish = () =>
        {
            _branchBlink.Stop();
            _branchBlink2.Play();
            _runnerSlow.Play();
        };

        var sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("upgrade_node_lightsup");
        if (sound != null)
        {
            sound.Play();
            sound.Dispose();
        }
    }
        
    void Update()
    {
        if (!_runnerAnimationEnabled)
            return;
        // p is the branch's local x wrapped into 0 to 1000, and t is a clock moving 300 units per
        // second that wraps about every 3.33 s. A branch at x = 150 fires 0.5 s into each cycle,
        // so branches further right fire later.
        var p = Mathf.Repeat(cachedTransform.localPosition.x, 1000);
        var t = (Time.time * 300) % 1000;
        if (t < p)
        {
            // t falls below p only after the clock wraps, which re-arms the latch for the next
            // cycle.
            _fxPlayed = false;
        }
        else if (t > p && !_fxPlayed)
        {
            _fxPlayed = true;
            // Skipped while the fill or the slow runner is still playing.
            if (!_branchFill.isPlaying && !_runnerSlow.IsPlaying())
                _runnerFast.Play();
        }
    }
    
    /// <summary>
    /// Stops every animation and clears the runner lists before the base removal.
    /// </summary>
    public override void Remove()
    {
        _branchFill.Stop();
        _branchBlink.Stop();
        _branchBlink2.Stop();
        _runnerFast.StopAndClear();
        _runnerSlow.StopAndClear();
        base.Remove();
    }
}
