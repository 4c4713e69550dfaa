/*
 * Damps a body after impacts: each collision doubles its linear and angular drag, and Update
 * lowers both by 2 per second down to the values captured in Awake. For example, a drag of 1
 * becomes 2 on impact and returns to 1 after half a second, and two quick hits compound to 4.
 */
using UnityEngine;

public class RigidbodyFixer : MonoBehaviour
{
    private Rigidbody _rigidbody;
    private float _originalDrag;
    private float _originalAngularDrag;

    private void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
        _originalDrag = _rigidbody.drag;
        _originalAngularDrag = _rigidbody.angularDrag;
    }

    private void OnCollisionEnter(Collision collisionInfo)
    {
        _rigidbody.angularDrag *= 2f;
        _rigidbody.drag *= 2f;
    }

    private float AdvanceValue(float x, float dXdT, float xMin)
    {
        float num = x + dXdT * Time.deltaTime;
        return (!(num < xMin)) ? num : xMin;
    }

    private void Update()
    {
        if (_rigidbody)
        {
            _rigidbody.drag = AdvanceValue(_rigidbody.drag, -2f, _originalDrag);
            _rigidbody.angularDrag = AdvanceValue(_rigidbody.angularDrag, -2f, _originalAngularDrag);
        }
        else
        {
            // Once the Rigidbody is gone, only this component is removed.
            Object.Destroy(this);
        }
    }
}
