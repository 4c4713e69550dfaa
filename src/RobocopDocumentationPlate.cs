/*
 * Scrolls a row of boss plates rightward each frame while enabled, fading each plate's icon
 * material by its x position and starting typing animations on its labels once it is nearly fully
 * visible. PlayAnimations switches the motion on or off. Update moves every plate by the same
 * shift and adds it to _xShift. Once the first plate passes x 2000, MoveFirstPlateToEnd places it
 * left of the others. Both lists are rotated together, so index i in one matches index i in the
 * other.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RobocopDocumentationPlate : NUIElement 
{
    public Color massColor;
    public Color defeatedColor;

    public float speedDocumentMoving    = 3.0f;
    public float plateScaleCoeff        = 2.7f;
    public float plateXOffset           = 20.0f;
    public float bossIconScale          = 500.0f;
    public float minAlpha               = 0.1f;
    public float maxAlpha               = 1.0f;
    public float startAlphaPosition     = -2000.0f;

    private UIAnimationList       _anims                = new UIAnimationList(16);
    private List<Material>        _bossIconsMaterials;
    private List<Transform>       _bossPlates;
    private bool                  _showAndUpdate;
    private float                 _xShift = 0.0f;
    private Transform             _currPlate = null;

    void Awake()
    {
        _bossIconsMaterials = new List<Material>();
        _bossPlates = new List<Transform>();
        _showAndUpdate = false;
    }
    
    void Update()
    {
        if (_showAndUpdate)
        {
            // Update needs at least one plate while running, since First throws on an empty list.
            Vector3 shift = Vector3.right * Time.deltaTime * speedDocumentMoving;
            
            for (int i = 0; i < _bossPlates.Count; i++)
            {
                _bossPlates[i].localPosition += shift;

                if (_bossPlates[i].localPosition.x > startAlphaPosition &&
                    _bossPlates[i].localPosition.x < 0)
                {
                    // The fade runs from maxAlpha near x 0 to minAlpha near startAlphaPosition.
                    // With the defaults, x = -1000 gives t = 0.5 and alpha 0.55. Alpha exceeds 0.8
                    // only when x > about -444.
                    float alpha = Mathf.Lerp(maxAlpha, 
                                             minAlpha, 
                                             Mathf.Abs(_bossPlates[i].localPosition.x / startAlphaPosition));
                    _bossIconsMaterials[i].SetFloat("_Alpha", alpha);

                    if(alpha > 0.8f)
                    {
                        // The check keeps a plate from restarting its text animation on every
                        // frame it stays bright.
                        if(_currPlate != _bossPlates[i])
                        {
                            _currPlate = _bossPlates[i];
                            PlayTextAnimationsForPlate(_currPlate);
                        }
                    }
                }
            }
            // _xShift follows the total scroll, so recycled plates are placed relative to the
            // moving row.
            _xShift += shift.x;

            if (_bossPlates.First().localPosition.x > 2000f)
            {
                MoveFirstPlateToEnd();
            }
        }
    }

    private void MoveFirstPlateToEnd()
    {
        Material mat = _bossIconsMaterials.First();
        mat.SetFloat("_Alpha", minAlpha);

        Transform first = _bossPlates.First();
        Transform icon = first.FindChild("Icon");
        // Half the plate spacing is subtracted before placing the plate and half after, leaving
        // room for the next recycled plate. With icon scale 500, each half is 20 + 2.7 * 500 / 2 =
        // 695.
        _xShift -= plateXOffset + plateScaleCoeff * icon.localScale.x / 2.0f;
        Util.SetLocalX(first, _xShift);
        _xShift -= plateXOffset + plateScaleCoeff * icon.localScale.x / 2.0f;

        _bossPlates.Remove(first);
        _bossPlates.Add(first);

        _bossIconsMaterials.Remove(mat);
        _bossIconsMaterials.Add(mat);

        // The labels are made fully transparent so they stay hidden until the typing animation
        // plays again.
        UILabel[] texts = first.GetComponentsInChildren<UILabel>();
        if(texts != null)
        {
            for(int i = 0; i < texts.Length; ++i)
            {
                texts[i].color = new Color(0, 0, 0, 0);
            }
        }
    }

    public void PlayAnimations(bool show)
    {
        _showAndUpdate = show;
    }

    private void PlayTextAnimationsForPlate(Transform plate)
    {
        // Only the current plate's labels animate.
        _anims.StopAndClear();

        UILabel bossName = Util.FindComponent<UILabel>(plate, "BossName");
        UILabel neutralized = Util.FindComponent<UILabel>(plate, "Neutralized");

        // An empty Neutralized text selects massColor, and any other text selects defeatedColor.
        bossName.color = (neutralized.text == string.Empty ? massColor : defeatedColor);
        neutralized.color = Color.red;

        _anims.Add(bossName.gameObject.AddComponent<UIAnimationTypingText>().Setup(0.0f, 0.5f, Interpolators.EasingType.Linear));
        _anims.Add(neutralized.gameObject.AddComponent<UIAnimationTypingText>().Setup(0.2f, 0.5f, Interpolators.EasingType.Linear));

        _anims.Play();
    }
}
