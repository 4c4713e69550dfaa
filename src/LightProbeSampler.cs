/*
 * Samples the baked light probes at a position and repacks the nine interpolated spherical
 * harmonic coefficients per colour channel into seven Vector4 constants. ShadeSH reads those
 * constants back to evaluate lighting for a normal. InterpolateSH must run before ShadeSH, because
 * the two share the static SH fields. Every working buffer is also static, so each call overwrites
 * the previous result.
 */
using UnityEngine;
/**
 * Spherical Harmonic annotations:

    L l + lmn
0   0   0   Y F(0.282095f) 

1   -1  1   Y L(-0.488603f,y) 
1   0   2   Z L(0.488603f,z) 
1   1   3   X L(-0.488603f,x) 

2   -2  4   X Y L(1.092548f,x*y) 
2   -1  5   Y Z L(-1.092548f,y*z) 
2   0   6   3 Z Z - 1 F(0.946176f,2*z*z-x*x-y*y) 
2   1   7   X Z L(-1.092548f,x*z) 
2   2   8   X X - Y Y F(0.546274f,x*x-y*y) 
 */
public class LightProbeSampler
{
  
    public static Vector4 SHAr;
    public static Vector4 SHAg;
    public static Vector4 SHAb;
    public static Vector4 SHBr;
    public static Vector4 SHBg;
    public static Vector4 SHBb;
    public static Vector4 SHC;

    static float[] _probe = new float[3 * 9];//9 coeffs, 3 channels: rgb
    static float[,] _sh = new float[9, 3];//calc result
    static Vector4[] _vCoeff = new Vector4[3];
    static Vector3 _x1 = Vector3.zero;
    static Vector3 _x2 = Vector3.zero;
    static Vector3 _x3 = Vector3.zero;
    static Vector4 _vB = Vector4.zero;
    static float _vC = 0;
    static Vector3 _sample = Vector4.zero;
    static Color _result = Color.black;
    static float SqrtPI = Mathf.Sqrt(3.1415927f);//sqrt(Mathf.PI)
    static float fC0 = 1f / (2f * SqrtPI);
    static float fC1 = Mathf.Sqrt(3f) / (3f * SqrtPI);
    static float fC2 = Mathf.Sqrt(15f) / (8f * SqrtPI);
    static float fC3 = Mathf.Sqrt(5f) / (16f * SqrtPI);
    static float fC4 = 0.5f * fC2;
  
    public static void InterpolateSH(Vector3 position, Renderer renderer)
    {
        // Fills _probe with 27 floats, which is 9 coefficients for each of 3 channels.
        LightmapSettings.lightProbes.GetInterpolatedLightProbe(position, renderer, _probe);
        int idx = 0;
        for (int i = 0; i < 9; i++)
            for (int col = 0; col < 3; col++)
            {
                // The loop reads _probe[3*i + col] into _sh[i, col], so channels are interleaved
                // per coefficient.
                _sh[i, col] = _probe[idx];
                idx++;
            }

        for (int i = 0; i < 3; i++)
        {
            _vCoeff[i].x = -fC1 * _sh[3, i];
            _vCoeff[i].y = -fC1 * _sh[1, i];
            _vCoeff[i].z = fC1 * _sh[2, i];
            // w adds the constant band to the constant part of coefficient 6, subtracting fC3
            // times it. The 3*fC3 term in SHB.z then supplies the z*z part.
            _vCoeff[i].w = fC0 * _sh[0, i] - fC3 * _sh[6, i];
        }
        SHAr = _vCoeff[0];
        SHAg = _vCoeff[1];
        SHAb = _vCoeff[2];
        for (int i = 0; i < 3; i++)
        {
            // SHB holds weights for x*y, y*z, z*z and z*x, the same order in which ShadeSH fills
            // _vB.
            _vCoeff[i].x = fC2 * _sh[4, i];
            _vCoeff[i].y = -fC2 * _sh[5, i];
            _vCoeff[i].z = 3f * fC3 * _sh[6, i];
            _vCoeff[i].w = -fC2 * _sh[7, i];
        }
        SHBr = _vCoeff[0];
        SHBg = _vCoeff[1];
        SHBb = _vCoeff[2];
        _vCoeff[0].x = fC4 * _sh[8, 0];
        _vCoeff[0].y = fC4 * _sh[8, 1];
        _vCoeff[0].z = fC4 * _sh[8, 2];
        // Only xyz carry the x*x - y*y weight for r, g and b; w is fixed at 1.
        _vCoeff[0].w = 1;
        SHC = _vCoeff[0];
    }

    public static Color ShadeSH(Vector3 normal)
    {
        _x1 = Vector3.zero;
        _x2 = Vector3.zero;
        _x3 = Vector3.zero;

        // The normal is extended with w = 1, so the constant band held in SHA*.w is added here.
        _x1.x = Vector4.Dot(SHAr, new Vector4(normal.x, normal.y, normal.z, 1f));
        _x1.y = Vector4.Dot(SHAg, new Vector4(normal.x, normal.y, normal.z, 1f));
        _x1.z = Vector4.Dot(SHAb, new Vector4(normal.x, normal.y, normal.z, 1f));

        _vB.x = normal.x * normal.y;
        _vB.y = normal.y * normal.z;
        _vB.z = normal.z * normal.z;
        _vB.w = normal.z * normal.x;

        _x2.x = Vector4.Dot(SHBr, _vB);
        _x2.y = Vector4.Dot(SHBg, _vB);
        _x2.z = Vector4.Dot(SHBb, _vB);

        _vC = normal.x * normal.x - normal.y * normal.y;
        // Assigning the Vector4 product to a Vector3 drops w, so only the three colour weights are
        // kept.
        _x3 = SHC * _vC;

        _sample = _x1 + _x2 + _x3;
        // Each channel takes the absolute value, so a negative sum comes out as its positive
        // magnitude, not as zero.
        _result.r =  Mathf.Abs(_sample.x);
        _result.g =  Mathf.Abs(_sample.y);
        _result.b =  Mathf.Abs(_sample.z);
        _result.a = 1;
        return _result;
    }
}
