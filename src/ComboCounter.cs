/*
 * Counts rapid kills of Human victims into a combo that lapses when a countdown runs out, and
 * draws it as a label with a shrinking star bar. Each kill restarts the countdown with a shorter
 * window.
 */
using System;
using UnityEngine; 

public class ComboCounter : MonoBehaviour
{
	int counter;
	public float duration = 10;
	public float durationReduction = 0.97f; // scale multiplier applied to duration on each counter increment
	
	public float counterToRatio = 0.5f; // for showRatio only
	public bool showRatio = true; // should we display ratio instead of counter 
	
	CountdownTimer timer = new CountdownTimer();

	void Start()
	{
		Main.Instance.Events.onKill += OnKill;
	}

	void OnDestroy()
	{
		if ( Main.Exists )
			Main.Instance.Events.onKill -= OnKill;
	}
	
	void OnKill(Character killer, Character victim, DamageInfo info)
	{
		if ( !( victim is Human ) )
			return;
		// The window shrinks geometrically with the count: with the defaults the first kill gives
		// 10 s, the second 9.7 s and the third about 9.41 s.
		timer.Run( duration * Mathf.Pow( durationReduction, counter ) );
		counter++;
	}

	void Update()
	{
		// The combo lapses once the last window ends without another qualifying kill.
		if ( !timer.IsRunning() )
			counter = 0;
	}

	void OnGUI()
	{
		if ( counter > 0 )
		{
			// The bar shrinks from 20 stars toward 1 as the window elapses; halfway through,
			// ceil(20 × 0.5) gives 10.
			string s2 = new string( '*', Mathf.CeilToInt( 20 * ( 1 - timer.Progress() ) ) );
			string s1 = showRatio 
				? string.Format("{0} {1:0.0}x {2}", Singleton<HdLocalizationManager>.Instance.Localize("loc_combo"), Ratio(), s2 )
				: string.Format("{0} {1:0} {2}", Singleton<HdLocalizationManager>.Instance.Localize("loc_combo"), counter, s2 );
			GUIStyle labelStyle = new GUIStyle( GUI.skin.GetStyle( "Label" ) );
			labelStyle.alignment = TextAnchor.MiddleLeft;
			GUI.Label( Util.Area( 60, 65, 20, 100 ), s1, labelStyle );
		}
	}
	
	public float Ratio()
	{
		// Grows linearly with the count; with 3 kills and 0.5 per kill it is 2.5.
		return 1 + counter * counterToRatio;
	}
}
