/*
 * Holds a min/max pair and draws random floats between them with Unity's Random.Range; the default
 * constructor gives 0..0, so GetRandomValue returns 0 until bounds are set.
 */
using UnityEngine;

public class FloatRange
{
    private float min;
    private float max;

    public FloatRange() 
    {
        min = 0.0f;
        max = 0.0f;
	}

    public FloatRange( float min, float max)
    {
        this.min = min;
        this.max = max;
    }

    public float GetRandomValue()
    {
        // Unity's float Random.Range includes both min and max.
        return Random.Range( min, max );
    }

    public void SetMin( float min )
    {
        this.min = min;
    }

    public void SetMax( float max )
    {
        this.max = max;
    }

    public float Min
    {
        get { return min; }
        set { min = value; }
    }

    public float Max
    {
        get { return max; }
        set { max = value; }
    }

}
