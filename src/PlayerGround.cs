/*
 * Passes trigger contacts from either foot collider to the owning Player as footstep events, and
 * ignores every contact until Init supplies an owner.
 */
using UnityEngine;

public class PlayerGround : MonoBehaviour
{
    public Collider LeftFoot;
    public Collider RightFoot;

    private Player _owner;

    public void Init(Player owner)
    {
        this._owner = owner;
    }

    void OnTriggerEnter(Collider collider)
    {
        if (_owner != null)
        {
            if (collider == LeftFoot || collider == RightFoot)
            {
                _owner.OnFootstep(collider);
            }
        }
    }
}
