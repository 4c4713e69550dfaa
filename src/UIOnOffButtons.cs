/*
 * Two-button ON/OFF switch that swaps the buttons' positions and captions instead of changing
 * their colors. Awake records both starting positions and wires only the OFF button's click to
 * flip Toggle; Start and every Toggle assignment reposition and relabel. While off, OnButton sits
 * at OffButton's original place and reads OFF, and the reverse.
 */
using UnityEngine;

public class UIOnOffButtons : MonoBehaviour
{	
	void Awake()
	{
		OnButton  = transform.Find("OnButton" ).GetComponent<UISimpleButton>();
		OffButton = transform.Find("OffButton").GetComponent<UISimpleButton>();
		
		_pos1 = OnButton. transform.localPosition;
		_pos2 = OffButton.transform.localPosition;
		
		OffButton.onClick += () => { Toggle = !Toggle; };
	}
	
	void Start()
	{
		UpdateToggle();
	}

    public bool Toggle
    {
        get
        {
            return this._toggle;
        }
        set
        {
            this._toggle = value;
            this.UpdateToggle();
        }
    }
	
	private UISimpleButton OnButton;
	private UISimpleButton OffButton;
	
	private bool _toggle;
	
	private Vector3 _pos1;
	private Vector3 _pos2;
	
	private void UpdateToggle()
	{
		OnButton .transform.localPosition = !_toggle? _pos2 : _pos1;
		OffButton.transform.localPosition = !_toggle? _pos1 : _pos2;
		
		string textOn  = "ON";
		string textOff = "OFF";
		
		OnButton.SetText (!_toggle? textOff : textOn );
		OffButton.SetText(!_toggle? textOn  : textOff);
	}
}
