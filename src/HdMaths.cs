/*
 * Static helpers for generic comparisons and simple maths: a clamp and an enum-driven comparison
 * over any IComparable<T>, the symbol text for each comparison, an S-shaped easing curve and a
 * power-of-two test by bit counting.
 */
using System;
using UnityEngine;

public static class HdMaths
{
    public enum Comparison
    {
        EqualTo,
        NotEqualTo,
        LessThan,
        GreaterThan,
        LessThanOrEqualTo,
        GreaterThanOrEqualTo,
        Count
    }

    /// <summary>
    /// Checks max first and min second, so if min exceeds max the result is min; e.g. Clamp(5, 10,
    /// 3) gives 3, then 10.
    /// </summary>
    public static T Clamp<T>( T value, T min, T max ) where T : IComparable<T>
    {
        T result = value;
        if ( value.CompareTo( max ) > 0 )
        {
            result = max;
        }

        if ( value.CompareTo( min ) < 0 )
        {
            result = min;
        }

        return result;
    }

    /// <summary>
    /// Count and any unknown value fall to default and give "==".
    /// </summary>
    public static string getComparisonSysmbol( Comparison function )
    {
        switch ( function )
        {
            default:
            case Comparison.EqualTo:
                return "==";

            case Comparison.NotEqualTo:
                return "!=";

            case Comparison.LessThan:
                return "<";

            case Comparison.GreaterThan:
                return ">";

            case Comparison.LessThanOrEqualTo:
                return "<=";

            case Comparison.GreaterThanOrEqualTo:
                return ">=";
        }
    }

    public static bool Compare<T>( T left, Comparison comparison, T right ) where T : IComparable<T>
    {
        int result = left.CompareTo( right );
        switch ( comparison )
        {
            case Comparison.EqualTo:
                return ( result == 0 );

            case Comparison.NotEqualTo:
                return ( result != 0 );

            case Comparison.LessThan:
                return ( result < 0 );

            case Comparison.GreaterThan:
                return ( result > 0 );

            case Comparison.LessThanOrEqualTo:
                return ( result <= 0 );

            case Comparison.GreaterThanOrEqualTo:
                return ( result >= 0 );
        }

        // Reached only for values outside the six comparisons, such as Count.
        HdDebug.Assert( false, string.Format( "Unknown comparison '{0}'.", comparison ) );
        return false;
    }

    public static float sineSmooth( float value )
    {
        // Maps 0..1 onto -π/2..π/2 so the sine rises from -1 to 1; e.g. 0 gives 0, 0.25 gives
        // about 0.146, 0.5 gives 0.5 and 1 gives 1.
        float radians = ( value * 2.0f - 1.0f ) * Mathf.PI / 2.0f;
        float sine = Mathf.Sin( radians );
        float result = ( sine + 1.0f ) * 0.5f;			// Remap from -1,1 to 0,1
        return result;
    }

    // Source: http://stackoverflow.com/questions/16043694/c-sharp-checking-if-is-a-number-is-a-power-of-2-by-checking-a-boolean
    // This uses bit twiddling which requires c/c++ like syntax
    public static bool isPowerOf2( int val )
    {
        uint count = 0;

        // Counts set bits over all 32 positions and is true only for exactly one; e.g. 8 has one
        // set bit and gives true, 6 has two and gives false, 0 has none and gives false.
        for ( int i = 0; i < 32; ++i )
        {
            count += ( ( val & ( 1 << i ) ) != 0 ) ? 1u : 0u;
        }

        return count == 1;
    }
}
