using UnityEngine;

/// <summary>
/// Places an arrow above the top of its parent's bounds and bobs it up and down.
/// </summary>
public class HintArrow : MonoBehaviour
{
    //
    // @Weird:
    // By no means these constants give ANY clue on the visual outcome of the effects in question.
    // Besides, their meaning differs in the sense of parameter being defined via frequency or amplitude.
    //
    private const float OscillFreq = 12f;
    private const float OscillRange = 0.5f;

    public Vector3 OriginalPosition { get; private set; }

    public static GameObject Create(GameObject parent)
    {
        // Falls back to a renderer in the children. If there is none at all, the arrow sits at the
        // parent's pivot.
        Renderer parentRenderer = parent.renderer ? parent.renderer : parent.GetComponentInChildren<Renderer>();

        GameObject hintArrow = Util.CreateGameObject("HintArrow");
        Util.SetParent(hintArrow, parent);

        hintArrow.transform.position = ! parentRenderer ? parent.transform.position : 
            (  Util.ZeroY(parentRenderer.transform.position)  +  (Vector3.up * parentRenderer.bounds.max.y)  );

        hintArrow.transform.rotation = Quaternion.identity;

        Vector3 colliderScale = hintArrow.transform.lossyScale;
        // Cancels the parent's world scale, so the arrow keeps unit size. For example, a parent
        // scale of 2 gives the arrow a local scale of 0.5.
        hintArrow.transform.localScale = new Vector3(1.0f / colliderScale.x, 1.0f / colliderScale.y, 1.0f / colliderScale.z);

        return hintArrow;
    }

    private void Start()
    {
        // Taken in Start, so any move between Create and the first frame becomes the base of the
        // bob.
        OriginalPosition = transform.position;
        Main.Instance.Visual.ShowOutline(gameObject, Color.white, true);
    }

    private void Update()
    {
        Util.RotateToCamera(transform);

        // Moves between 0 and OscillRange upward. With a frequency of 12 rad/s, one cycle takes
        // about 0.52 seconds of game time.
        float dy = (Mathf.Sin(TimeControl.gameTime * OscillFreq) + 1.0f) * 0.5f * OscillRange;
        transform.position = OriginalPosition + Vector3.up * dy;
    }

    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }
}
