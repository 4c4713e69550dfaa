/*
 * Shared static helpers for a Unity game: rectangle and angle math, random picks, explosion and
 * EMP damage, transform and hierarchy navigation, resource loading, string parsing and
 * navigation-mesh queries. Many hierarchy searches rest on DoForHierarchy, whose callback result
 * decides whether a branch is walked further. The random helpers draw from UnityEngine.Random
 * unless a seed is passed. The radial explosion computes its damage through GetExplosionDamage.
 * Static caches (Find, QuickFindChild, DoRarely timestamps and Fibonacci numbers) live for the
 * whole run until ClearCaches or the matching reset is called; ClearCaches leaves the Fibonacci
 * list alone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Zenmetor;

[ExecuteInEditMode]
public static class Util
{
    /// <summary>
    /// Cache of Fibonacci values shared by every call to FibonacciNumber. It is created as {0, 1}
    /// on first use and only grows, so entry i always holds F(i).
    /// </summary>
    private static List<int> numbers = null;

    /// <summary>
    /// Per-object, per-name timestamps written by DoRarely. The outer key is the caller's object,
    /// the inner key a name chosen by the caller, and the value is the clock reading of the last
    /// call that returned true. Entries are removed only by DoRarelyReset or ClearCaches, so
    /// objects used as keys stay referenced.
    /// </summary>
    public static Dictionary<object, Dictionary<string, float>> rarelyMap =
        new Dictionary<object, Dictionary<string, float>>();

    public static bool FakeEnableServerTime = false;

    public static TimeSpan timeBonus = TimeSpan.Zero;

    /// <summary>
    /// Coordinates are percentages of the parent, and the center/size pair is turned into a
    /// top-left corner. Example: center (50, 50), size (20, 10) in an 800x600 parent at the origin
    /// gives x = 800 * 40 / 100 = 320, y = 600 * 45 / 100 = 270, width 160, height 60.
    /// </summary>
    public static Rect Area(float centerX, float centerY, float sizeX, float sizeY, Rect parent)
    {
        return new Rect(
            parent.x + parent.width * (centerX - sizeX / 2f) / 100f,
            parent.y + parent.height * (centerY - sizeY / 2f) / 100f,
            parent.width * sizeX / 100f,
            parent.height * sizeY / 100f
        );
    }

    /// <summary>
    /// Same as the overload above with the whole screen as parent, so values are percentages of
    /// Screen.width and Screen.height read at call time.
    /// </summary>
    public static Rect Area(float centerX, float centerY, float sizeX, float sizeY)
    {
        return Area(centerX, centerY, sizeX, sizeY,
            new Rect(0f, 0f, Screen.width, Screen.height));
    }

    public static void LabelInEditor(Vector3 position, string text)
    {
    }

    public static bool IsSelectedInEditor(GameObject obj)
    {
        return false;
    }

    /// <summary>
    /// Maps [0, infinity) onto [0, 1) and keeps order: 0 gives 0, 1 gives 0.5, 3 gives 0.75, and
    /// large x approaches 1 without reaching it.
    /// </summary>
    public static float ZeroInfinityToZeroOne(float x)
    {
        return 1f - 1f / (x + 1f);
    }

    /// <summary>
    /// Drops y and moves z into the y slot, so a ground-plane position can be used where a point in
    /// the XY plane is expected.
    /// </summary>
    public static Vector3 XyzToXz0(Vector3 vector)
    {
        return new Vector3(vector.x, vector.z, 0f);
    }

    public static Vector2 XyzToXz(Vector3 vector)
    {
        return new Vector2(vector.x, vector.z);
    }

    public static Vector3 ZeroY(this Vector3 vector)
    {
        Vector3 res = vector;
        res.y = 0f;
        return res;
    }

    /// <summary>
    /// Keeps only the heading: the yaw from eulerAngles is rebuilt into a rotation with zero pitch
    /// and roll.
    /// </summary>
    public static Quaternion OnlyY(this Quaternion rotation)
    {
        return Quaternion.Euler(0, rotation.eulerAngles.y, 0);
    }

    public static Vector3 OnlyY(this Vector3 vector)
    {
        return new Vector3(0, vector.y, 0);
    }

    /// <summary>
    /// Rounds down, then adds 1 with a probability given by the fractional part through Chance, so
    /// the expected result follows the input. Example: 2.3 gives 2, with roughly a 30 percent
    /// chance of 3 instead.
    /// </summary>
    public static int RoundToIntProb(float number)
    {
        return Mathf.FloorToInt(number) + (!Util.Chance(100f * (number - Mathf.FloorToInt(number))) ? 0 : 1);

    }

    /// <summary>
    /// Recovers each component's magnitude from the diagonal of the rotation part, clamped at 0 so
    /// rounding cannot feed a negative number to Sqrt. The signs of x, y and z then come from the
    /// off-diagonal differences. w stays non-negative, and because Mathf.Sign returns 1 for 0, a
    /// zero component stays zero.
    /// </summary>
    public static Quaternion MatrixToQuaternion(Matrix4x4 m) {
        Quaternion q = new Quaternion();
        q.w = Mathf.Sqrt( Mathf.Max( 0, 1 + m[0,0] + m[1,1] + m[2,2] ) ) / 2; 
        q.x = Mathf.Sqrt( Mathf.Max( 0, 1 + m[0,0] - m[1,1] - m[2,2] ) ) / 2; 
        q.y = Mathf.Sqrt( Mathf.Max( 0, 1 - m[0,0] + m[1,1] - m[2,2] ) ) / 2; 
        q.z = Mathf.Sqrt( Mathf.Max( 0, 1 - m[0,0] - m[1,1] + m[2,2] ) ) / 2; 
        q.x *= Mathf.Sign( q.x * ( m[2,1] - m[1,2] ) );
        q.y *= Mathf.Sign( q.y * ( m[0,2] - m[2,0] ) );
        q.z *= Mathf.Sign( q.z * ( m[1,0] - m[0,1] ) );
        return q;
    }
	
    /// <summary>
    /// Exclusive on both ends: 5.InRange(0, 5) is false. Relies on IComparable, so n, a and b must
    /// be comparable with each other.
    /// </summary>
    public static bool InRange<T>(this T n, T a, T b) where T : IComparable
    {
        return n.CompareTo(a) > 0 && n.CompareTo(b) < 0;
    }

    /// <summary>
    /// Inclusive counterpart of InRange: 5.InSegment(0, 5) is true.
    /// </summary>
    public static bool InSegment<T>(this T n, T a, T b) where T : IComparable
    {
        return n.CompareTo(a) >= 0 && n.CompareTo(b) <= 0;
    }

    /// <summary>
    /// Gives the position of value within [a, b] as a fraction clamped to 0..1. Value 15 between 10
    /// and 20 gives 0.5, and anything below a gives 0.
    /// </summary>
    public static float FractionInInterval(float value, float a, float b)
    {
        return Mathf.Clamp01((value - a) / (b - a));
    }

    /// <summary>
    /// Projects only the min and max corners of the box, then flips y from the camera's bottom-up
    /// screen space into a top-down GUI rect. The rect reflects those two corners alone, not the
    /// other six.
    /// </summary>
    public static Rect ToScreenSpace(this Bounds bounds, Camera camera)
    {
        var min = camera.WorldToScreenPoint(bounds.min);
        var max = camera.WorldToScreenPoint(bounds.max);
        return new Rect(min.x, Screen.height - min.y, max.x - min.x, min.y - max.y);
    }

    /// <summary>
    /// Pushes a value lying strictly inside (a, b) out to the nearer end; values at or outside the
    /// ends come back unchanged. Example with a = 0, b = 10: 3 gives 0 and 8 gives 10. The tie 5
    /// gives a because the test is strict.
    /// </summary>
    public static float ClampOutside(float val, float a, float b)
    {
        return !val.InRange(a, b) ? val : val - a > b - val ? b : a;
    }

    /// <summary>
    /// Uses the property that n is a Fibonacci number exactly when 5n²+4 or 5n²-4 is a perfect
    /// square, checked by whether the square root is whole. Example: n = 8 gives 5*64+4 = 324 =
    /// 18², so true.
    /// </summary>
    public static bool IsFibonacci(int n)
    {
        float x1 = Mathf.Sqrt(5 * n * n + 4);
        float x2 = Mathf.Sqrt(5 * n * n - 4);
        return Mathf.Round(x1) == x1 || Mathf.Round(x2) == x2;
    }

    /// <summary>
    /// Returns F(number) with F(0) = 0 and F(1) = 1, extending the shared cache up to the requested
    /// index when needed. Example: FibonacciNumber(5) with a fresh cache appends 1, 2, 3, 5 and
    /// returns 5; later calls for indexes up to 5 only read the list.
    /// </summary>
    public static int FibonacciNumber(int number)
    {
        if (numbers == null)
        {
            numbers = new List<int> {0, 1};
        }

        if (number >= numbers.Count)
        {
            // Each new entry sums the two before it. Because the loop starts at the current Count,
            // index i is always the next slot to append.
            for (int i = numbers.Count; i <= number; i++)
            {
                numbers.Add(numbers[i - 2] + numbers[i - 1]);
            }
        }

        return numbers[number];
    }

    /// <summary>
    /// Atan2(x, z) measures a heading on the ground plane from +z toward +x, ignoring y. DeltaAngle
    /// then returns the shortest signed turn between the two headings in degrees. Example: from
    /// (0,0,1) to (1,0,0) gives 90.
    /// </summary>
    public static float SignedAngleXZ(Vector3 from, Vector3 to)
    {
        return Mathf.DeltaAngle(Mathf.Atan2(from.x, from.z) * Mathf.Rad2Deg,
            Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg);
    }

    /// <summary>
    /// Brings any angle into (-180, 180]: 270 becomes -90, -190 becomes 170, and 180 stays 180.
    /// </summary>
    public static float NormAngle(float angle)
    {
        angle = Mathf.Repeat(angle, 360);
        if (angle > 180)
        {
            angle -= 360;
        }

        return angle;
    }

    /// <summary>
    /// Oscillates between from and to with the given period. The sine form starts at the midpoint
    /// at time 0 and reaches to at a quarter period. The linear form is a triangle wave: it starts
    /// at from, reaches to at half a period, and returns to from after a full period.
    /// </summary>
    public static float PingPong(float time, float period, float from, float to, bool sinus = true)
    {
        float diff = to - from;

        return sinus
            ? (Mathf.Sin((time / period) * Mathf.PI * 2) + 1) / 2 * diff + from
            : from + diff - Mathf.Abs(((time * 2 / period) % 2) * diff - diff);
    }

    /// <summary>
    /// Turns from toward to by at most maxAngle degrees. The Slerp fraction is maxAngle divided by
    /// the remaining angle, clamped to 1 so it never overshoots. Example: with the rotations 90
    /// degrees apart and maxAngle 30, it moves one third of the way.
    /// </summary>
    public static Quaternion MoveTowards(Quaternion from, Quaternion to, float maxAngle)
    {
        return Quaternion.Slerp(from, to, Mathf.Clamp01(maxAngle / Quaternion.Angle(from, to)));
    }

    /// <summary>
    /// Plain average; the selector overload does the work with the identity function.
    /// </summary>
    public static Vector3 VectorsAverage(this IEnumerable<Vector3> vectors)
    {
        return vectors.VectorsAverage(v => v);
    }

    /// <summary>
    /// The sequence is enumerated twice, once to sum and once to count, so a lazily built sequence
    /// runs its source twice.
    /// </summary>
    public static Vector3 VectorsAverage<T>(this IEnumerable<T> vectors, Func<T, Vector3> selector)
    {
        return vectors.Aggregate(Vector3.zero, (s, v) => s + selector(v)) / vectors.Count();
    }

    /// <summary>
    /// For positive inputs, gives the larger value divided by the smaller, so the result is at
    /// least 1: (2, 8) gives 4, and so does (8, 2).
    /// </summary>
    public static float DivisionRatio(float a, float b)
    {
        return a / b >= 1f ? a / b : b / a;
    }

    /// <summary>
    /// Returns the stored value or the given default without adding the key.
    /// </summary>
    public static V Peek<K, V>(this IDictionary<K, V> dict, K key, V @default)
    {
        return dict.ContainsKey(key) ? dict[key] : @default;
    }

    /// <summary>
    /// Any index outside 0..Count-1, including a negative one, yields the default instead of
    /// throwing.
    /// </summary>
    public static V Peek<V>(this IList<V> list, int index, V @default)
    {
        return list.Count <= index || index < 0 ? @default : list[index];
    }

    /// <summary>
    /// Clamps the index into the valid range, so 10 on a three-item list returns the last item and
    /// -1 returns the first.
    /// </summary>
    public static V PeekInBounds<V>(this IList<V> list, int index)
    {
        return list[Mathf.Clamp(index, 0, list.Count - 1)];
    }

    /// <summary>
    /// params lets callers write x.InArray(a, b, c); membership uses the default equality of T.
    /// </summary>
    public static bool InArray<T>(this T obj, params T[] array)
    {
        return array.Contains(obj);
    }

    public static void SetLayer(this GameObject obj, int layer)
    {
        obj.SetLayer(true, layer);
    }

    /// <summary>
    /// The action returns true for every node, so the walk descends into the whole subtree;
    /// doForRoot decides only whether the object itself changes layer.
    /// </summary>
    public static void SetLayer(this GameObject obj, bool doForRoot, int layer)
    {
        obj.DoForHierarchy(doForRoot, o => { o.layer = layer; return true; });
    }

    /// <summary>
    /// The ray length equals the distance between the points, so only obstacles between them on the
    /// Const.MaskObstacles layers count.
    /// </summary>
    public static bool AnyObstacles(Vector3 from, Vector3 to)
    {
        var delta = to - from;
        return Physics.Raycast(from, delta, delta.magnitude, Const.MaskObstacles);
    }


    /// <summary>
    /// Same test swept with a sphere of the given radius, so it also catches obstacles that pass
    /// near the line.
    /// </summary>
    public static bool AnyObstaclesSphere(Vector3 from, Vector3 to, float radius)
    {
        var delta = to - from;
        return Physics.SphereCast(new Ray(from, delta), radius, delta.magnitude, Const.MaskObstacles);
    }

    /// <summary>
    /// Tests the straight line across the navigation mesh over all areas (mask -1). hit.hit is set
    /// when the line is stopped before it reaches the target.
    /// </summary>
    public static bool AnyNavObstacles(Vector3 from, Vector3 to)
    {
        NavMeshHit hit;
        NavMesh.Raycast(from, to, out hit, -1);
        return hit.hit;
    }

    /// <summary>
    /// Linear falloff from damageInCenter at range 0 to damageOnBorder at range radius or more,
    /// then scaled by ApplyRandomness. Example: range 2, radius 8, center 100, border 20 gives
    /// factor 0.25 and 0.75*100 + 0.25*20 = 80 before randomness.
    /// </summary>
    private static float GetExplosionDamage(float range, float radius, float damageInCenter, float damageOnBorder,
        float damageRandomness)
    {
        float factor = Mathf.Clamp(range / radius, 0f, 1f);
        float dmg = (1f - factor) * damageInCenter + factor * damageOnBorder;
        dmg = Util.ApplyRandomness(dmg, damageRandomness);
        return dmg;
    }

    /// <summary>
    /// Radial explosion. Characters found within radius of the center are filtered and then damaged
    /// by their surface distance. Destructibles within radius + innerRadius on the obstacle and
    /// cover layers are damaged the same way, scaled by the source's cover factor. Characters
    /// receive the damage deferred; destructibles receive it at once.
    /// </summary>
    public static void ExplosionDealsDamage(float damageInCenter, float damageOnBorder, float damageRandomness,
        WeaponData.AmmoType ammoType,
        Vector3 center, float radius, float innerRadius, Character source, Consumable consumable, float impulse,
        Func<Character, bool> charFilter, Func<Destructible, bool> destructibleFilter = null,
        bool triggeredByPlayer = false)
    {
        // Warning
        // innerRadius used in 2 meanings! inner zero-damage radius and radius in where consumables does not receive damage.
        // For characters we use it as zero-damage radius, for destructables applies second variant.

        foreach (var character in Scene.FindCharactersNearby(center, radius))
        {
            if (charFilter != null && !charFilter(character))
                continue;

            // Flags the three boss types. The player-sourced branch below caps their damage at a
            // share of total health.
            bool isBossTank = character is HunterKillerAerial ||
                              character is SpiderTank ||
                              character is HunterKillerTank;

            // real distance to collider surface
            var delta = (character.Center() - center).ZeroY();
            // A negative value, for a target overlapping the inner radius, is clamped to 0 by the
            // falloff and so counts as point-blank.
            float distance = delta.magnitude - character.Radius() - innerRadius;

            // Quadratic falloff used only for the push: distance 4 with radius 8 gives (1 - 0.5)²
            // = 0.25 of the impulse, and 0 at or beyond the radius.
            float relDistance = Mathf.Pow(1 - Mathf.Clamp01(distance / radius), 2);

            var damageInCenterLocal = damageInCenter;

            if (triggeredByPlayer)
            {
                // do not split damage for Prisoner and GenericFighter for player, because of their absence on second day
                if (character is GenericFighter || character is Prisoner)
                    continue;

                // For player-sourced explosions, damage is a share of the target's total health
                // rather than the damage values passed in.
                if (source is Player)
                {
                    // Script explosion distance need for tutorial explosion that instant kill all enemies even if they on the edge of explosion
                    var scriptExplosionDistance = Vector3.Distance(center, character.transform.position);
                    // Measured from the center to the character's pivot, not its surface, so this
                    // test is stricter than the surface distance used elsewhere.
                    bool isScriptedExplosions = scriptExplosionDistance < innerRadius;

                    if (isScriptedExplosions)
                    {
                        // Inside the inner radius, ordinary characters take their whole total
                        // health. Boss tanks take 10 percent in the tutorial, or the configured
                        // percentage otherwise.
                        if (isBossTank)
                        {
                            if (Tutorial.IsRunning())
                                damageInCenterLocal = character.healthTotal * 0.1f;
                            else
                                damageInCenterLocal = character.healthTotal * Main.Instance.Data.common.secondaryDamagePercentForBossInInnerRadius / 100f;
                        }
                        else
                            damageInCenterLocal = character.healthTotal;
                    }
                    else
                    {
                        // Outside the inner radius, the starting amount is total health times a
                        // configured percentage (10 percent for bosses during the tutorial).
                        // GetExplosionDamage then fades it to 0 at the radius. Example: 1000
                        // health at 50 percent gives 500 at the surface and 250 halfway out,
                        // before randomness.
                        float damageOnBorderLocal = character.healthTotal;
                        
                        if (isBossTank)
                        {
                            if (Tutorial.IsRunning())
                                damageOnBorderLocal *= 0.1f;
                            else
                                damageOnBorderLocal *= Main.Instance.Data.common.secondaryDamagePercentForBossInOuterRadius / 100f;
                        }
                        else
                            damageOnBorderLocal *= Main.Instance.Data.common.secondaryDamagePercentForNormalInOuterRadius / 100f;
                        
                        damageInCenterLocal = GetExplosionDamage(distance, radius, damageOnBorderLocal, 0.0f, damageRandomness);
                    }

                    Debug.Log($"Total Health:{character.healthTotal}   Damage:{damageInCenterLocal}");
                }
                else
                {
                    damageInCenterLocal = GetExplosionDamage(distance, radius, damageInCenter, damageOnBorder, damageRandomness);
                }
            }
            else
            {
                damageInCenterLocal = GetExplosionDamage(distance, radius, damageInCenter, damageOnBorder, damageRandomness);
            }

            // The push points from the center through the character on all axes, not flattened
            // like the distance, and is scaled by the quadratic falloff. The blast extent passed
            // on is radius + innerRadius. The weapon is taken from the source only when the source
            // is a Human.
            character.DeferredDamage(new ExplosionInfo(damageInCenterLocal, DamageInfo.Type.Explosion, ammoType, source,
                impulse * (character.Center() - center).normalized * relDistance, 0f, 0f, 100f,
                center, radius + innerRadius, consumable, (source as Human)?.inventory.weapon));
        }

        // Destructibles are searched within radius + innerRadius, while characters are searched
        // within radius alone.
        foreach (var destructible in Scene.Nearby<Destructible>(center, radius + innerRadius, Const.MaskObstacles | Const.MaskCover, true))
        {
            if (destructible == null || (destructibleFilter != null && !destructibleFilter(destructible)))
                continue;

            if (destructible.IsDestroyed())
                continue;

            // Set before damage is applied so the destructible can tell whether the player caused
            // it.
            destructible.TriggeredByPlayer = source is Player;

            var bounds = destructible.GetBounds();

            // real distance to collider surface
            var delta = (bounds.center - center).ZeroY();
            // Uses the bounds' half-diagonal as the object's size, so large or elongated objects
            // count as nearer than their center.
            float distance = delta.magnitude - bounds.extents.magnitude - innerRadius;

            // Without a source the factor is 1, so the plain falloff damage applies.
            float dmg = GetExplosionDamage(distance, radius, damageInCenter, damageOnBorder, damageRandomness) *
                        (source != null ? source.data.explosiveDamageToCoversFactor : 1.0f);
            float relDistance = Mathf.Pow(1 - Mathf.Clamp01(distance / radius), 2);

            destructible.OnDamage(new ExplosionInfo(dmg, DamageInfo.Type.Explosion, ammoType, source,
                impulse * (bounds.center - center).normalized * relDistance, 0f, 0f, 100f,
                center, radius + innerRadius, consumable, (source as Human)?.inventory.weapon));
        }
    }

    /// <summary>
    /// Overlap-based variant. Instead of a radius, each character and destructible in the scene is
    /// tested for intersection with the explosion's box. Each hit takes damageBase plus a uniform
    /// random offset within plus or minus damageBias. The push has full strength for every hit
    /// target, with no falloff.
    /// </summary>
    public static void ExplosionDealsDamage(float damageBase, float damageBias, WeaponData.AmmoType ammoType,
        Bounds explosionBounds,
        Character source, Consumable consumable, float impulse,
        Func<Character, bool> charFilter, Func<Destructible, bool> destructibleFilter,
        bool triggeredByPlayer = false)
    {
        // Scans every character rather than making a spatial query, so the cost grows with the
        // number of characters in the scene.
        foreach (var character in Scene.CharsAll)
        {
            if (charFilter != null && !charFilter(character))
                continue;

            // We located GenericFighters nears player in Tutorial that leads to lack of score for missions.
            // keep them alive
            if (triggeredByPlayer && (character is GenericFighter || character is Prisoner))
                continue;

            // Because of FBGA-3519
            CapsuleCollider charColl = character.gameObject.GetComponent<CapsuleCollider>();

            // Characters without a CapsuleCollider on their own object are skipped, since the
            // overlap is tested against that collider's bounds.
            if (charColl == null)
                continue;
            
            if (!explosionBounds.Intersects(charColl.bounds))
                continue;        

            float damage = damageBase + UnityEngine.Random.Range(-damageBias, damageBias);

            // Unlike the radial form, damage here is applied at once through OnDamage, and the
            // extent passed on is the box's half-diagonal.
            character.OnDamage(new ExplosionInfo(damage, DamageInfo.Type.Explosion, ammoType, source,
                impulse * (character.Center() - explosionBounds.center).normalized, 0f, 0f, 100f,
                explosionBounds.center, explosionBounds.extents.magnitude, consumable, (source as Human)?.inventory.weapon));
        }

        // Every destructible in the scene is tested against the box; null entries and those
        // rejected by the filter are skipped.
        foreach (var destructible in Scene.Destructibles)
        {
            if (destructible == null || (destructibleFilter != null && !destructibleFilter(destructible)))
                continue;

            var bounds = destructible.GetBounds();

            if (!explosionBounds.Intersects(bounds))
                continue;

            destructible.TriggeredByPlayer = source is Player;

            // Each destructible draws its own random offset, and then the source's cover factor
            // applies as in the radial form.
            float dmg = (damageBase + UnityEngine.Random.Range(-damageBias, damageBias)) *
                        (source != null ? source.data.explosiveDamageToCoversFactor : 1.0f);

            destructible.OnDamage(new ExplosionInfo(dmg, DamageInfo.Type.Explosion, ammoType, source,
                impulse * (bounds.center - explosionBounds.center).normalized, 0f, 0f, 100f,
                explosionBounds.center, explosionBounds.extents.magnitude, consumable, (source as Human)?.inventory.weapon));
        }
    }

    /// <summary>
    /// EMP centered on the player rather than on the center passed in: distance and radius come
    /// from the player's center and from the damageRadius of the weapon chosen below. Each enemy
    /// takes damage in one of three tiers. Outside the radius it loses a configured share of total
    /// health; inside it, heavy and boss enemies lose a fixed fraction, and all others take a flat
    /// 1,000,000. Stun values apply to the first two tiers only.
    /// </summary>
    public static void EMPDealsDamage(float damageInCenter, float damageOnBorder, float damageRandomness,
        WeaponData.AmmoType ammoType,
        Vector3 center, float radius, float innerRadius, Character source, Consumable consumable, float impulse,
        Func<Character, bool> charFilter, Func<Destructible, bool> destructibleFilter,
        bool triggeredByPlayer = false)
    {
        var plr = Scene.Player;
        // If the current weapon is not a secondary one, the secondary it names through
        // secondaryWeaponId supplies the radius and stun values.
        var w = plr.inventory.weapon;

        if (!w.isSecondary)
        {
            w = plr.inventory.GetWeapon(w.data.secondaryWeaponId);
        }

        foreach (var character in Scene.Enemies)
        {
            var isHeavy = character.IsHeavy();
            var isHunterKiller = character is HunterKillerAerial;
            var isSpiderTank = character is SpiderTank;
            var isHunterKillerTank = character is HunterKillerTank;

            var distance = (plr.Center() - character.Center()).magnitude;

            // Distance is measured between centers in full 3D, including height.
            if (distance > w.data.damageRadius)
            {
                var dmg = character.healthTotal *
                          (Main.Instance.Data.common.empDamagePercentForEnemiesOutsideRadius / 100f);
                
                // During the tutorial the share is fixed at 10 percent, overriding the configured
                // value.
                if (Tutorial.IsRunning())
                {
                    dmg = character.healthTotal * 0.1f;
                }
                
                character.OnDamage(new ExplosionInfo(dmg, DamageInfo.Type.Explosion, ammoType, source, Vector3.zero,
                    w.data.stunChance, w.data.stunTime, 0f,
                    plr.Center(), w.data.damageRadius, consumable, w));
            }
            else if (isHunterKiller || isSpiderTank || isHunterKillerTank || isHeavy)
            {
                // Heavy and boss enemies inside the radius lose a third of total health, or a
                // tenth during the tutorial: 900 total health gives 300 or 90.
                float devider = !Tutorial.IsRunning() ? 3.0f : 10.0f;
                
                var dmg = character.healthTotal / devider;
                
                character.OnDamage(new ExplosionInfo(dmg, DamageInfo.Type.Explosion, ammoType, source, Vector3.zero,
                    w.data.stunChance, w.data.stunTime, 0f,
                    plr.Center(), w.data.damageRadius, consumable, w));
            }
            else
            {
                // Only this tier gets a push, and the push grows with distance from the player
                // instead of falling off.
                character.OnDamage(new ExplosionInfo(1f * 1000 * 1000, DamageInfo.Type.Explosion, ammoType, source,
                    impulse * (character.Center() - plr.Center()).normalized * distance,
                    0f, 0f, 0f,
                    plr.Center(), w.data.damageRadius, consumable, w));
            }
        }
    }

    /// <summary>
    /// Sets the object's layer and the capsule's shape in one call and returns the collider so
    /// calls can be chained. The material is replaced only when one is given.
    /// </summary>
    public static CapsuleCollider ConfigureCapsule(this CapsuleCollider collider, int layer, float x, float y, float z,
        float radius, float height, int direction, PhysicMaterial physicMaterial)
    {
        collider.gameObject.layer = layer;
        collider.direction = direction;
        collider.center = new Vector3(x, y, z);
        collider.radius = radius;
        collider.height = height;

        if (physicMaterial)
        {
            collider.material = physicMaterial;
        }

        return collider;
    }

    /// <summary>
    /// Returns the same rigidbody so calls can be chained.
    /// </summary>
    public static Rigidbody ConfigureRigidbody(this Rigidbody rigidbody, float mass, bool isKinematic, bool useGravity,
        float linearDrag, float angularDrag)
    {
        rigidbody.mass = mass;
        rigidbody.isKinematic = isKinematic;
        rigidbody.useGravity = useGravity;
        rigidbody.drag = linearDrag;
        rigidbody.angularDrag = angularDrag;
        return rigidbody;
    }

    /// <summary>
    /// Every unseeded RandomFrom overload ends in the IList form, which picks uniformly with
    /// UnityEngine.Random; a general sequence is first copied to an array.
    /// </summary>
    public static T RandomFrom<T>(this IEnumerable<T> en)
    {
        return RandomFrom(en.ToArray());
    }

    public static T RandomFrom<T>(params T[] array)
    {
        return RandomFrom(array as IList<T>);
    }

    public static T RandomFrom<T>(this List<T> list)
    {
        return RandomFrom(list as IList<T>);
    }

    public static T RandomFrom<T>(this IList<T> list)
    {
        // An empty list gives default(T) instead of throwing. Random.Range with ints excludes the
        // upper bound, so every index 0..Count-1 is possible.
        return list.Count == 0 ? default(T) : list[UnityEngine.Random.Range(0, list.Count)];
    }

    public static T RandomFrom<T>(int seed, IEnumerable<T> en)
    {
        return RandomFrom(seed, en.ToArray());
    }

    /// <summary>
    /// Deterministic pick: the absolute seed modulo the length. Seed 7 on three items gives index
    /// 1, and so does seed -7.
    /// </summary>
    public static T RandomFrom<T>(int seed, params T[] array)
    {
        return array[Mathf.Abs(seed) % array.Length];
    }

    /// <summary>
    /// Same seeded rule, applied to lists.
    /// </summary>
    public static T RandomFrom<T>(this IList<T> list, int seed)
    {
        return list[Mathf.Abs(seed) % list.Count];
    }

    /// <summary>
    /// A dictionary has no positional indexer, so this walks its enumeration up to a random index;
    /// the cost is linear in the count.
    /// </summary>
    public static KeyValuePair<K, T> RandomFromDictionary<K, T>(Dictionary<K, T> dictionary)
    {
        int index = UnityEngine.Random.Range(0, dictionary.Count);
        int i = 0;

        foreach (var pair in dictionary)
        {
            if (i++ == index)
                return pair;
        }

        // index >= dictionary.Count
        return dictionary.GetEnumerator().Current;
    }

    public static K RandomKeyFromDictionary<K, T>(Dictionary<K, T> dictionary)
    {
        return RandomFromDictionary(dictionary).Key;
    }

    public static T RandomValueFromDictionary<K, T>(Dictionary<K, T> dictionary)
    {
        return RandomFromDictionary(dictionary).Value;
    }

    /// <summary>
    /// Weighted draw that picks a key with probability weight / total. A number in [0, total] is
    /// drawn, and the weights are subtracted in enumeration order until it reaches 0 or below.
    /// Example: {a: 1, b: 3} with a draw of 2.5 leaves 1.5 after a and -1.5 after b, so b is
    /// returned.
    /// </summary>
    public static T RandomByWeights<T>(this Dictionary<T, float> dictionary)
    {
        HdDebug.Assert(dictionary.Count > 0, " No Items in the dictionary");

        float total = 0.0f;
        foreach (KeyValuePair<T, float> pair in dictionary)
        {
            HdDebug.Assert(pair.Value >= 0.0f, " pair value is negative ");
            total += pair.Value;
        }

        float r = UnityEngine.Random.Range(0, total);
        foreach (KeyValuePair<T, float> pair in dictionary)
        {
            r -= pair.Value;
            if (r <= 0.0f)
            {
                return pair.Key;
            }
        }

        HdDebug.Assert(false, " Cannot get an item from weight ");
        return default(T);
    }

    /// <summary>
    /// Returns a shuffled copy and leaves the input untouched.
    /// </summary>
    public static List<T> CloneAsShuffledList<T>(this IEnumerable<T> enumerable)
    {
        var a = enumerable.ToList();
        Shuffle(a);
        return a;
    }

    /// <summary>
    /// Fisher-Yates shuffle in place: each position, from the end backward, is swapped with a
    /// random slot at or before it, which gives every order the same chance.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        for (int i = list.Count; i > 1; i--)
        {
            int r = UnityEngine.Random.Range(0, i);
            var temp = list[r];
            list[r] = list[i - 1];
            list[i - 1] = temp;
        }
    }

    public static bool Chance(float percent)
    {
        return UnityEngine.Random.Range(0f, 99.9f) < percent;
    }

    /// <summary>
    /// Deterministic counterpart: the last two decimal digits of seed are compared with the
    /// percentage, so seed 137 passes for any percent above 37.
    /// </summary>
    public static bool Chance(float percent, int seed)
    {
        return seed % 100 < percent;
    }

    /// <summary>
    /// With an object, the roll happens only when DoRarely lets it through for that object and
    /// name, so the chance applies at most about once per recheckDelay. The &amp;&amp;
    /// short-circuit means no random number is drawn while throttled.
    /// </summary>
    public static bool ChancePerTime(float percent, object obj, string name, float recheckDelay)
    {
        return obj == null ? Chance(percent) : DoRarely(obj, name, recheckDelay) && Chance(percent);
    }

    /// <summary>
    /// Unit vector on the ground plane for an angle in degrees, measured from +x toward +z: 0 gives
    /// (1,0,0) and 90 gives (0,0,1).
    /// </summary>
    public static Vector3 InCircle(float angle)
    {
        return new Vector3(Mathf.Cos((float) (angle/180*Mathf.PI)), 0, Mathf.Sin((float) (angle/180*Mathf.PI)));
    }

    public static Vector3 RandomInCircle()
    {
        return InCircle(UnityEngine.Random.Range(0f, 360f));
    }

    /// <summary>
    /// Scales by a random factor within plus or minus randomness of 1: 100 with 0.2 lands between
    /// 80 and 120.
    /// </summary>
    public static float ApplyRandomness(this float number, float randomness)
    {
        return number * (1f + UnityEngine.Random.Range(-1f, 1f) * randomness);
    }

    public static float Range(float a, float b)
    {
        return UnityEngine.Random.Range(a, b);
    }

    public static float PlusMinus(float a)
    {
        return Range(-a, a);
    }

    /// <summary>
    /// Each axis is drawn on its own, so the point lies in the box spanned by the two corners.
    /// </summary>
    public static Vector3 RandomVector(Vector3 from, Vector3 to)
    {
        return new Vector3(UnityEngine.Random.Range(from.x, to.x), UnityEngine.Random.Range(from.y, to.y),
            UnityEngine.Random.Range(from.z, to.z));
    }

    public static Vector3 RandomVector(Vector3 size)
    {
        return new Vector3(UnityEngine.Random.Range(0, size.x), UnityEngine.Random.Range(0, size.y),
            UnityEngine.Random.Range(0, size.z));
    }

    /// <summary>
    /// Applies each modification in list order through ModifyValue, which skips entries it cannot
    /// apply.
    /// </summary>
    public static void ModifyValues(GameObject obj, List<FieldModification> modifiers)
    {
        modifiers.ForEach(m =>
        {
            ModifyValue(obj, m.component, m.field, m.value);
        });
    }
    
    /// <summary>
    /// The outer key is the component name, and the inner map goes from field name to value text;
    /// each pair goes through ModifyValue.
    /// </summary>
    public static void ModifyValuesOld(GameObject obj, Dictionary<string, Dictionary<string, string>> modifiers)
    {
        foreach (var pair in modifiers)
        {
            var component = pair.Key;

            foreach (var innerpair in pair.Value)
            {
                var field = innerpair.Key;
                var value = innerpair.Value;

                ModifyValue(obj, component, field, value);
            }
        }
    }

    /// <summary>
    /// Sets a public field by reflection on a component found by its type name. A missing component
    /// or field is ignored, and an empty string for an int or float field becomes 0. A value that
    /// cannot be converted leaves the field as it was, because the exception is swallowed.
    /// Conversion uses Convert.ChangeType with the current culture.
    /// </summary>
    public static void ModifyValue(GameObject obj, string component, string field, string value)
    {
        var comp = obj.GetComponent(component);

        if (!(bool) comp)
            return;

        var info = comp.GetType().GetField(field);

        if (info == null)
            return;

        if (value == string.Empty)
        {
            if (info.FieldType == typeof (int) || info.FieldType == typeof (float))
                value = "0";
        }

        try
        {
            info.SetValue(comp, Convert.ChangeType(value, info.FieldType));
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Same field updates as ModifyValue, but the component and its type are looked up once per
    /// outer entry, and the inner map is copied before it is iterated.
    /// </summary>
    public static void ModifyValues(GameObject obj, Dictionary<string, Dictionary<string, string>> modifiers)
    {
        foreach (var pair in modifiers)
        {
            var component = pair.Key;
            var comp = obj.GetComponent(component);

            if (!(bool) comp)
                return;

            var values = new Dictionary<string, string>(pair.Value);
            var type = comp.GetType();

            foreach (var innerpair in values)
            {
                var field = innerpair.Key;
                var value = innerpair.Value;

                var info = type.GetField(field);

                if (info == null)
                    return;

                if (value == string.Empty)
                {
                    if (info.FieldType == typeof (int) || info.FieldType == typeof (float))
                        value = "0";
                }

                try
                {
                    info.SetValue(comp, Convert.ChangeType(value, info.FieldType));
                }
                catch (Exception ex)
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Returns parent itself when its name matches. Otherwise returns the first transform with
    /// exactly that name in the order GetComponentsInChildren yields, which also covers inactive
    /// objects when findInactive is true.
    /// </summary>
    public static Transform FindTransform(Transform parent, string name, bool findInactive)
    {
        if (parent == null) return null;
        if (parent.name == name) return parent;

        var transforms = parent.GetComponentsInChildren<Transform>(findInactive);

        foreach (var t in transforms)
        {
            if (t.name == name) return t;
        }

        return null;
    }

    /// <summary>
    /// Searches inactive objects too, unlike the one-argument FindTransform extension.
    /// </summary>
    public static GameObject FindObject(GameObject parent, string name)
    {
        if (null == parent)
            return null;

        var t = FindTransform(parent.transform, name, true);

        return null == t ? null : t.gameObject;
    }

    /// <summary>
    /// Depth-first, each object before its children, and the first tagged object found ends the
    /// search. Inactive children are visited because GetChild does not skip them.
    /// </summary>
    public static GameObject FindObjectWithTagInHierarchy(GameObject obj, string tagName)
    {
        if (obj.tag == tagName)
            return obj;

        GameObject ret = null;
        int childCount = obj.transform.childCount;

        for (int i = 0; i < childCount; i++)
        {
            ret = Util.FindObjectWithTagInHierarchy(obj.transform.GetChild(i).gameObject, tagName);

            if (ret)
                break;
        }

        return ret;
    }

    public static Transform FindTransform(this Transform parent, string name)
    {
        return FindTransform(parent, name, false);
    }

    /// <summary>
    /// Starts at t itself and climbs through the parents until a name matches; gives null when the
    /// root is passed without a match.
    /// </summary>
    public static Transform FindTransformUpwards(this Transform t, string name)
    {
        while (t != null && t.name != name)
            t = t.parent;

        return t;
    }

    public static TComponent FindComponent<TComponent>(Transform parent, string name, bool findInactive)
        where TComponent : Component
    {
        var t = FindTransform(parent, name, findInactive);
        return t != null ? t.GetComponent<TComponent>() : (TComponent) null;
    }

    public static TComponent FindComponent<TComponent>(Transform parent, string name) where TComponent : Component
    {
        return FindComponent<TComponent>(parent, name, false);
    }

    /// <summary>
    /// Loads a prefab whose resource path is the type's full name as given by Type.ToString.
    /// </summary>
    public static T CreateGameObject<T>() where T : Component
    {
        return CreateGameObject<T>(typeof (T).ToString());
    }

    public static T CreateGameObject<T>(string resourceName) where T : Component
    {
        return CreateGameObject(resourceName).GetComponent<T>();
    }

    public static GameObject CreateGameObject(string resourceName)
    {
        return CreateGameObject(resourceName, bundles: false);
    }

    /// <summary>
    /// Resources.Load gives null for a missing path, and the as cast gives null for an asset that
    /// is not a GameObject; in either case no instance is made.
    /// </summary>
    public static GameObject CreateGameObject(string resourceName, bool bundles)
    {
        var prefab = Resources.Load(resourceName) as GameObject;
        return !prefab ? null : UnityEngine.Object.Instantiate(prefab) as GameObject;
    }

    public static GameObject CreateGameObject(string fileName, string path)
    {
        return Util.CreateGameObject(path + "/" + fileName, true);
    }

    public static T CreateGameObjectFromResourcesOrBundles<T>(string folder, string path) where T : Component
    {
        return CreateGameObjectFromResourcesOrBundles(folder, path).GetComponent<T>();
    }

    public static GameObject CreateGameObjectFromResourcesOrBundles(string folder, string path)
    {
        var prefab = Util.LoadFromResourcesOrBundles(folder, path);
        return !prefab ? null : UnityEngine.Object.Instantiate(prefab) as GameObject;
    }

    /// <summary>
    /// A 1x1 texture of one color. DontSave keeps it from being saved with the scene or unloaded as
    /// an unused asset.
    /// </summary>
    public static Texture2D CreateTexture(Color color)
    {
        var tex = new Texture2D(1, 1);
        tex.SetPixel(0, 0, color);
        tex.Apply();
        tex.hideFlags = HideFlags.DontSave;
        return tex;
    }

    /// <summary>
    /// Inserts the build tag before the extension: "items.json" with tag "b12" becomes
    /// "items_b12.json". Any directory part is dropped.
    /// </summary>
    public static string GetFileNameWithBuildTag(string fileName)
    {
        return string.Format("{0}_{1}{2}",
            Path.GetFileNameWithoutExtension(fileName),
            Zenmetor.UnityBuildSystem.BuildInfo.buildTag,
            Path.GetExtension(fileName));
    }

    /// <summary>
    /// Cache for Find, mapping a name to the object GameObject.Find returned. It is shared by all
    /// callers until ResetFind or ClearCaches.
    /// </summary>
    private static readonly Dictionary<string, GameObject> gameObjects = new Dictionary<string, GameObject>();

    public static void ResetFind()
    {
        gameObjects.Clear();
    }

    /// <summary>
    /// Checks the cache first. Misses are not cached, so a name that does not exist yet is searched
    /// again on every call. A cached object that has since been destroyed tests false through
    /// Unity's overloaded bool, and its entry is removed.
    /// </summary>
    public static GameObject Find(string name)
    {
        GameObject obj;

        if (!gameObjects.TryGetValue(name, out obj))
        {
            obj = GameObject.Find(name);

            if (!obj)
                return null;

            gameObjects[name] = obj;
            return obj;
        }

        if (!obj)
        {
            gameObjects.Remove(name);
            return null;
        }
        else
            return obj;
    }

    /// <summary>
    /// Transform.FindChild looks among direct children by name, or follows a path with slashes.
    /// </summary>
    public static GameObject FindChild(this GameObject parent, string name)
    {
        var t = parent.transform.FindChild(name);
        return !t ? null : t.gameObject;
    }

    public static GameObject FindChild(this MonoBehaviour behaviour, string name)
    {
        return FindChild(behaviour.gameObject, name);
    }

    public static GameObject GetParent(this GameObject obj)
    {
        var t = obj.transform.parent;
        return !t ? null : t.gameObject;
    }

    /// <summary>
    /// Assigning Transform.parent keeps the world pose. A null or destroyed newParent moves the
    /// object to the scene root.
    /// </summary>
    public static GameObject SetParent(this GameObject obj, GameObject newParent)
    {
        obj.transform.parent = !newParent ? null : newParent.transform;
        return obj;
    }

    public static void SetParent(this Transform obj, Transform newParent)
    {
        obj.parent = newParent;
    }

    /// <summary>
    /// Parents first and resets afterwards, so the object ends up at the parent's origin with the
    /// parent's rotation and scale.
    /// </summary>
    public static GameObject SetParentAndReset(this GameObject obj, GameObject newParent)
    {
        SetParent(obj, newParent);
        Reset(obj);
        return obj;
    }

    public static void SetParentAndReset(this Transform obj, Transform newParent)
    {
        obj.SetParent(newParent);
        Reset(obj);
    }

    /// <summary>
    /// Puts target in source's pose: the root takes source's world position and rotation, and each
    /// transform under target takes the local position, rotation and scale of the transform of the
    /// same name under source (names found only on one side are left alone). Used when a character
    /// swaps its model for another of a different detail level.
    /// </summary>
    public static void SetTransformsFromSource(this GameObject source, GameObject target)
    {
        var sourceByName = new Dictionary<string, Transform>();
        foreach (var t in source.GetComponentsInChildren<Transform>(true))
        {
            if (!sourceByName.ContainsKey(t.name))
                sourceByName.Add(t.name, t);
        }

        target.transform.position = source.transform.position;
        target.transform.rotation = source.transform.rotation;
        foreach (var t in target.GetComponentsInChildren<Transform>(true))
        {
            Transform from;
            if (t == target.transform || !sourceByName.TryGetValue(t.name, out from) || from == source.transform)
                continue;
            t.localPosition = from.localPosition;
            t.localRotation = from.localRotation;
            t.localScale = from.localScale;
        }
    }

    /// <summary>
    /// Resets only direct children, not deeper levels.
    /// </summary>
    public static void ResetAllChildTransforms(this Transform obj)
    {
        foreach (Transform t in obj)
        {
            Reset(t);
        }
    }

    public static void SetParentAndReset(this Transform obj, Transform newParent, Vector3 localPos)
    {
        obj.SetParent(newParent);
        Reset(obj);
        obj.localPosition = localPos;
    }

    public static void AddChild(this GameObject obj, GameObject child)
    {
        if (child != null)
        {
            child.transform.parent = obj.transform;
        }
    }

    public static void AddChild(this Transform obj, Transform child)
    {
        if (child != null)
        {
            child.parent = obj;
        }
    }

    public static void AddChildAndReset(this Transform obj, Transform child)
    {
        if (child != null)
        {
            SetParentAndReset(child, obj);
        }
    }

    public static void AddChildAndReset(this Transform obj, Transform child, Vector3 localPos)
    {
        if (child != null)
        {
            SetParentAndReset(child, obj, localPos);
        }
    }

    public static void Reset(this GameObject obj)
    {
        Reset(obj.transform);
    }

    public static void Reset(this Transform obj)
    {
        obj.localPosition = Vector3.zero;
        obj.localScale = Vector3.one;
        obj.localRotation = Quaternion.identity;
    }

    public static void CopyLocalFrom(this Transform obj, Transform source)
    {
        obj.localPosition = source.localPosition;
        obj.localScale = source.localScale;
        obj.localRotation = source.localRotation;
    }

    /// <summary>
    /// Position and rotation are zeroed after parenting, so the child starts at the parent's
    /// origin.
    /// </summary>
    public static GameObject CreateChild(this GameObject parent, string name)
    {
        var go = new GameObject(name);
        SetParent(go, parent);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        return go;
    }

    /// <summary>
    /// The clone goes under the same parent with the original's local position and rotation.
    /// </summary>
    public static GameObject CloneGameObject(GameObject obj)
    {
        var clone = UnityEngine.Object.Instantiate(obj) as GameObject;
        SetParent(clone, GetParent(obj));

        clone.transform.localPosition = obj.transform.localPosition;
        clone.transform.localRotation = obj.transform.localRotation;
        return clone;
    }

    /// <summary>
    /// Each child is detached before Destroy because Destroy takes effect only at the end of the
    /// frame. Without the detach, childCount would not drop and the loop would not end.
    /// </summary>
    public static void DestroyChildObjects(this Transform obj)
    {
        while (obj.childCount > 0)
        {
            Transform t = obj.GetChild(0);
            t.SetParent(null);
            UnityEngine.Object.Destroy(t.gameObject);
        }
    }

    /// <summary>
    /// Tests obj itself first, then each ancestor up to the root.
    /// </summary>
    public static GameObject FindCustomUpwards(this GameObject obj, Func<GameObject, bool> condition)
    {
        for (var go = obj; go != null; go = go.GetParent())
        {
            if (condition(go))
                return go;
        }

        return null;
    }

    /// <summary>
    /// The condition uses the component's implicit bool, so a destroyed component does not count.
    /// </summary>
    public static T FindComponentUpwards<T>(this GameObject obj) where T : Component
    {
        var go = obj.FindCustomUpwards(n => n.GetComponent<T>());
        return !go ? null : go.GetComponent<T>();
    }

    /// <summary>
    /// Starts at the parent, so obj's own component is ignored; an object with no parent gives
    /// null.
    /// </summary>
    public static TComponent FindComponentInParents<TComponent>(this GameObject obj) where TComponent : Component
    {
        return obj.GetParent().FindComponentUpwards<TComponent>();
    }

    /// <summary>
    /// Counts the parent steps from child up to parent: 0 when they are the same object, 1 for a
    /// direct child. If parent is not an ancestor, the count runs up to the scene root.
    /// </summary>
    public static int MeasureChildDepth(GameObject child, GameObject parent)
    {
        int distance = 0;

        for (GameObject cur = child;
            cur != parent && cur != null;
            cur = cur.GetParent())
            distance++;

        return distance;
    }

    /// <summary>
    /// Instantiates and parents the copy, then resets its local transform so it sits at the
    /// parent's origin.
    /// </summary>
    public static GameObject AttachInstantiated(this GameObject parent, UnityEngine.Object resource)
    {
        return (UnityEngine.Object.Instantiate(resource) as GameObject).SetParentAndReset(parent);
    }

    public static GameObject AttachInstantiated(this GameObject parent, string resource, Vector3 pos, Quaternion rot)
    {
        return (UnityEngine.Object.Instantiate(Resources.Load(resource), pos, rot) as GameObject).SetParentAndReset(
            parent);
    }

    public static GameObject AttachInstantiated(this GameObject parent, string resource)
    {
        return (UnityEngine.Object.Instantiate(Resources.Load(resource)) as GameObject).SetParentAndReset(parent);
    }

    public static GameObject AttachNew(this GameObject parent, string name)
    {
        return new GameObject(name).SetParentAndReset(parent);
    }

    public static GameObject MoveTo(this GameObject obj, Vector3 position, Quaternion rotation)
    {
        obj.transform.position = position;
        obj.transform.rotation = rotation;
        return obj;
    }

    public static GameObject MoveTo(this GameObject obj, Vector3 position)
    {
        return MoveTo(obj, position, Quaternion.identity);
    }

    public static GameObject MoveToLocal(this GameObject obj, Vector3 position, Quaternion rotation)
    {
        obj.transform.localPosition = position;
        obj.transform.localRotation = rotation;
        return obj;
    }

    public static GameObject MoveToLocal(this GameObject obj, Vector3 position)
    {
        return MoveToLocal(obj, position, Quaternion.identity);
    }

    /// <summary>
    /// Cache for QuickFindChild, keyed by the pair of parent object and child name.
    /// </summary>
    private static readonly Dictionary<KeyValuePair<GameObject, string>, GameObject> gameObjectChildren =
        new Dictionary<KeyValuePair<GameObject, string>, GameObject>();

    public static void ResetFindChild()
    {
        gameObjectChildren.Clear();
    }

    /// <summary>
    /// Same caching rules as Find, but per parent: misses are searched again, and destroyed hits
    /// are dropped.
    /// </summary>
    public static GameObject QuickFindChild(this GameObject parent, string name)
    {
        var key = new KeyValuePair<GameObject, string>(parent, name);
        GameObject obj;

        if (!gameObjectChildren.TryGetValue(key, out obj))
        {
            obj = FindChild(parent, name);

            if (!obj)
                return null;

            gameObjectChildren[key] = obj;
            return obj;
        }

        if (!obj)
        {
            gameObjectChildren.Remove(key);
            return null;
        }
        else
            return obj;
    }

    public static GameObject QuickFindChild(this MonoBehaviourExt behaviour, string name)
    {
        return QuickFindChild(behaviour.gameObject, name);
    }

    public static GameObject QuickFindChild(this MonoBehaviour behaviour, string name)
    {
        return QuickFindChild(behaviour.gameObject, name);
    }

    /// <summary>
    /// Pre-order walk. The action's result for a child decides whether that child's own subtree is
    /// visited, which lets callers prune branches; the result for the root is ignored. childCount
    /// is read on each iteration.
    /// </summary>
    public static void DoForHierarchy(this GameObject root, bool doForRoot, Func<GameObject, bool> action)
    {
        if (doForRoot)
            action(root);

        var transform = root.transform;
        for (int i = 0; i < transform.childCount; ++i)
        {
            var child = transform.GetChild(i);

            if (action(child.gameObject))
                DoForHierarchy(child.gameObject, false, action);
        }
    }

    public static void DoForHierarchy(this GameObject root, Func<GameObject, bool> action)
    {
        root.DoForHierarchy(true, action);
    }

    /// <summary>
    /// Post-order walk: each child's subtree is handled before the child itself, and the root comes
    /// last, so every node is visited and nothing can be pruned.
    /// </summary>
    public static void DoForHierarchyReverse(this GameObject root, bool doForRoot, Action<GameObject> action)
    {
        var transform = root.transform;
        for (int i = 0; i < transform.childCount; ++i)
        {
            var child = transform.GetChild(i);
            DoForHierarchyReverse(child.gameObject, false, action);
            action(child.gameObject);
        }

        if (doForRoot)
            action(root);
    }

    public static void DoForHierarchyReverse(this GameObject root, Action<GameObject> action)
    {
        root.DoForHierarchyReverse(true, action);
    }

    /// <summary>
    /// Collects root and all its descendants, then keeps the one closest to target by squared
    /// distance. Ties keep the earlier one, and root is the answer when nothing is closer.
    /// </summary>
    public static Transform GetNearestTransform(Transform root, Vector3 target)
    {
        var list = new List<Transform>();
        root.gameObject.DoForHierarchy(x =>
        {
            list.Add(x.transform);
            return true;
        });

        var nearest = root;

        foreach (var transform in list)
        {
            var delta = target - transform.position;

            if (delta.sqrMagnitude < (target - nearest.position).sqrMagnitude)
                nearest = transform;
        }

        return nearest;
    }

    /// <summary>
    /// Considers only rigidbodies on active objects, since GetComponentsInChildren skips inactive
    /// ones by default, and returns null when there are none.
    /// </summary>
    public static Rigidbody GetNearestRigidbody(Transform root, Vector3 target)
    {
        var transforms = root.GetComponentsInChildren<Rigidbody>();

        Rigidbody nearest = null;

        foreach (var rigidbody in transforms)
        {
            if (nearest != null && nearest != null)
            {
                var delta = target - rigidbody.position;

                if (!(delta.sqrMagnitude < (target - nearest.position).sqrMagnitude))
                    continue;
            }

            nearest = rigidbody;
        }

        return nearest;
    }

    /// <summary>
    /// Searches below root only, and the subtree of a matching node is not searched further.
    /// </summary>
    public static GameObject FindCustomChild(this GameObject root, Func<GameObject, bool> checkNode)
    {
        GameObject child = null;

        root.DoForHierarchy(false, node =>
        {
            if (checkNode(node))
            {
                child = node;
                return false;
            }
            else
                return true;
        });

        return child;
    }

    public static GameObject FindCustomChild(this MonoBehaviour behaviour, Func<GameObject, bool> checkNode)
    {
        return FindCustomChild(behaviour.gameObject, checkNode);
    }

    /// <summary>
    /// Matches are collected in pre-order. Nodes under a match are not examined, so nested matches
    /// are left out.
    /// </summary>
    public static List<GameObject> FindCustomChildren(this GameObject root, Func<GameObject, bool> checkNode)
    {
        var children = new List<GameObject>();

        root.DoForHierarchy(false, node =>
        {
            if (checkNode(node))
            {
                children.Add(node);
                return false;
            }
            else
                return true;
        });

        return children;
    }

    public static List<GameObject> FindCustomChildren(this MonoBehaviour behaviour, Func<GameObject, bool> checkNode)
    {
        return FindCustomChildren(behaviour.gameObject, checkNode);
    }

    public static GameObject FindChildWithComponent<T>(this GameObject root) where T : Component
    {
        return FindChildWithComponent<T>(root, false);
    }

    /// <summary>
    /// Includes root itself and only active objects, and returns the first hit in
    /// GetComponentsInChildren order.
    /// </summary>
    public static GameObject FindChildWithComponent<T>(this GameObject root, bool suppressErrors) where T : Component
    {
        var elements = root.GetComponentsInChildren<T>();

        if (elements != null && elements.Length > 0)
        {
            return elements[0].gameObject;
        }
        else
            return null;
    }

    public static GameObject FindChildWithComponent<T>(this MonoBehaviour behaviour) where T : Component
    {
        return FindChildWithComponent<T>(behaviour.gameObject);
    }

    private static void FindChildrenWithComponent<T>(GameObject obj, List<T> result) where T : Component
    {
        // GetComponentsInChildren<T> already returns T[], so AddRange copies all active matches
        // into result.
        var components = obj.GetComponentsInChildren<T>() as T[];
        result.AddRange(components);
    }

    public static List<T> FindChildrenWithComponent<T>(GameObject obj) where T : Component
    {
        var result = new List<T>();
        FindChildrenWithComponent<T>(obj, result);
        return result;
    }

    /// <summary>
    /// At each level a direct child (or path) match is preferred; after that, each child's subtree
    /// is searched in order and the first match found wins.
    /// </summary>
    public static Transform FindChildInHierarchy(this Transform root, string name)
    {
        var child = root.FindChild(name);

        if (child == null)
        {
            for (int i = 0; i < root.childCount; i++)
            {
                child = root.GetChild(i).FindChildInHierarchy(name);
                if (child != null)
                    return child;
            }

            return null;
        }
        else
            return child;
    }

    public static GameObject FindChildInHierarchy(this GameObject obj, string name)
    {
        var res = obj.transform.FindChildInHierarchy(name);
        return res != null ? res.gameObject : null;
    }

    public static GameObject FindChildInHierarchy(this MonoBehaviour behaviour, string name)
    {
        return FindChildInHierarchy(behaviour.gameObject, name);
    }

    public static GameObject FindOrCreate(string name)
    {
        return FindOrCreate(null, name);
    }

    /// <summary>
    /// A leading slash is kept for the global Find, where it anchors the name at the scene root,
    /// but is stripped for the child lookup and for a new object's name. When parent is given, the
    /// found or created object is placed under it.
    /// </summary>
    public static GameObject FindOrCreate(this GameObject parent, string name)
    {
        var obj = parent == null ? Find(name) : FindChild(parent, name.TrimStart('/'));

        if (!obj)
            obj = new GameObject(name.TrimStart('/'));

        if (parent != null)
            obj.transform.parent = parent.transform;

        return obj;
    }

    /// <summary>
    /// Strips the "(Clone)" suffix that Instantiate adds to names.
    /// </summary>
    public static GameObject RemoveClonePostfix(this GameObject obj)
    {
        string name = obj.name;
        TryRemovePostfix(ref name, "(Clone)");
        obj.name = name;
        return obj;
    }

    public static string WithoutClonePostfix(string name)
    {
        TryRemovePostfix(ref name, "(Clone)");
        return name;
    }

    public static void SetGameObjectVisible(GameObject obj, bool visible)
    {
        SetGameObjectVisible(obj, visible, new HashSet<string>());
    }

    /// <summary>
    /// Toggles each renderer on obj and below it. A node whose name is in ignores is skipped
    /// together with its whole subtree.
    /// </summary>
    public static void SetGameObjectVisible(GameObject obj, bool visible, HashSet<string> ignores)
    {
        obj.DoForHierarchy(
            node =>
            {
                if (ignores.Contains(node.name))
                {
                    return false;
                }

                if (node.renderer != null)
                {
                    node.renderer.enabled = visible;
                }

                return true;
            }
        );
    }

    /// <summary>
    /// Builds the slash-separated path from baseGO down to childGO without baseGO's own name, e.g.
    /// "Body/Arm/Hand". Returns false with an empty path if baseGO is not an ancestor. childGO
    /// equal to baseGO gives true and an empty path.
    /// </summary>
    public static bool GetPathForObjectInHierarchy(GameObject childGO, GameObject baseGO, ref string path)
    {
        bool found = false;
        path = string.Empty;

        for (var t = childGO.transform; t != null; t = t.parent)
        {
            if (t == baseGO.transform)
            {
                found = true;
                break;
            }

            if (path.Length == 0)
            {
                path = t.name;
            }
            else
            {
                path = t.name + "/" + path;
            }
        }

        if (!found)
            path = string.Empty;

        return found;
    }

    public static T FindObjectOfType<T>() where T : Component
    {
        return UnityEngine.Object.FindObjectOfType(typeof (T)) as T;
    }

    public static T[] FindObjectsOfType<T>() where T : Component
    {
        return UnityEngine.Object.FindObjectsOfType(typeof (T)) as T[];
    }

    /// <summary>
    /// The implicit bool test means a destroyed component is replaced by a new one.
    /// </summary>
    public static T GetOrAddComponent<T>(this GameObject obj) where T : Component
    {
        var c = obj.GetComponent<T>();
        return !c ? obj.AddComponent<T>() : c;
    }

    public static void SafeDestroyComponent<T>(GameObject obj) where T : Component
    {
        SafeDestroyComponent<T>(obj, immediate: false);
    }

    /// <summary>
    /// immediate uses DestroyImmediate, which also works in edit mode; otherwise the component is
    /// removed at the end of the frame.
    /// </summary>
    public static void SafeDestroyComponent<T>(GameObject obj, bool immediate) where T : Component
    {
        var c = obj.GetComponent<T>();

        if (c != null)
        {
            if (immediate)
            {
                UnityEngine.Object.DestroyImmediate(c);
            }
            else
            {
                UnityEngine.Object.Destroy(c);
            }
        }
    }

    /// <summary>
    /// Loads only while cached is null, and a failed load leaves it null so the next call tries
    /// again. The ref lets the caller's own field serve as the cache.
    /// </summary>
    public static T GetCachedOrLoad<T>(ref T cached, string path) where T : UnityEngine.Object
    {
        if (cached == null && !string.IsNullOrEmpty(path))
        {
            cached = Resources.Load(path) as T;
        }

        return cached;
    }

    public static T GetCachedOrLoadFromResourcesOrBundles<T>(ref T cached, string folder, string path)
        where T : UnityEngine.Object
    {
        if (cached == null && !string.IsNullOrEmpty(path))
        {
            cached = LoadFromResourcesOrBundles(folder, path) as T;
        }

        return cached;
    }

    /// <summary>
    /// Resources.Load takes paths without extensions, so the extension is stripped. On a miss, the
    /// same path under "Bundles/" is tried.
    /// </summary>
    public static UnityEngine.Object LoadFromResourcesOrBundles(string folder, string path)
    {
        var obj = Resources.Load(GetPathWithoutExtension(path));

        if (obj == null)
        {
            obj = Resources.Load(GetPathWithoutExtension("Bundles/" + path));
        }

        return obj;
    }

    public static T LoadFromResourcesOrBundles<T>(string folder, string path)
        where T : UnityEngine.Object
    {
        return LoadFromResourcesOrBundles(folder, path) as T;
    }

    public static byte[] LoadConfigFile(string path)
    {
        return Util.LoadConfigFile(path, fromAssetBundles: false);
    }

    /// <summary>
    /// Prefers a copy in the temporary cache folder named with the build tag (see
    /// GetFileNameWithBuildTag). If reading it throws for any reason, it falls back to a TextAsset
    /// in Resources, and returns null when there is none.
    /// </summary>
    public static byte[] LoadConfigFile(string path, bool fromAssetBundles)
    {
        byte[] result = null;

        try
        {
            result = StorageManager.ReadFromLocation(Path.Combine(StorageManager.TemporaryCachePath,
                GetFileNameWithBuildTag(Path.GetFileName(path))));
        }
        catch (Exception ex)
        {
            UnityEngine.Object unityAssetresult = Resources.Load(GetPathWithoutExtension(path));

            if (unityAssetresult == null)
                return null;

            TextAsset ta = unityAssetresult as TextAsset;
            result = ta.bytes;
        }

        return result;
    }

    /// <summary>
    /// Drops everything from the last dot onward: "Configs/items.json" gives "Configs/items", and a
    /// path with no dot comes back unchanged.
    /// </summary>
    public static string GetPathWithoutExtension(string path)
    {
        if (path == null)
            return null;

        int extPos;

        if ((extPos = path.LastIndexOf('.')) == -1)
            return path;

        return path.Substring(0, extPos);
    }

    public static bool DoRarelyReal(object obj, string name, float minDelay)
    {
        return DoRarely(obj, name, minDelay, true);
    }

    public static bool DoRarely(object obj, string name, float minDelay)
    {
        return DoRarely(obj, name, minDelay, false);
    }

    /// <summary>
    /// Rate limiter per object and name. The first call records the time and returns true. Later
    /// calls return true, and update the time, only once minDelay scaled by a per-object factor has
    /// passed. The factor is 1 + 0.1 * (hash % 997) / 997, which lies between 0.9 and 1.1 and
    /// spreads out objects sharing a delay. Example: hash 500 gives about 1.05, so minDelay 2
    /// becomes 2.1 seconds. useRealTime chooses TimeControl.realTime over game time.
    /// </summary>
    public static bool DoRarely(object obj, string name, float minDelay, bool useRealTime)
    {
        Dictionary<string, float> names;

        if (!rarelyMap.TryGetValue(obj, out names))
        {
            names = new Dictionary<string, float>();
            rarelyMap.Add(obj, names);
        }

        float m = !useRealTime ? Time.time : TimeControl.realTime;

        float t;

        if (!names.TryGetValue(name, out t))
        {
            names.Add(name, m);
            return true;
        }

        var offsetFactor = 1f + 0.1f*((obj == null ? 0 : obj.GetHashCode())%997/997f);

        if (m - t >= minDelay*offsetFactor)
        {
            names[name] = m;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Removing the entry makes the next DoRarely call for that name return true at once.
    /// </summary>
    public static void DoRarelyReset(object obj, string name)
    {
        if (rarelyMap.ContainsKey(obj) && rarelyMap[obj].ContainsKey(name))
            rarelyMap[obj].Remove(name);
    }

    public static void TryGetComponent<T>(this NUIElement obj, ref T component, string path) where T : Component
    {
        TryGetComponent(obj.cachedTransform, ref component, path);
    }

    public static void GetComponent<T>(this NUIElement obj, ref T component, string path) where T : Component
    {
        GetComponent(obj.cachedTransform, ref component, path);
    }

    public static void TryGetComponent<T>(this MonoBehaviour obj, ref T component, string path) where T : Component
    {
        TryGetComponent(obj.transform, ref component, path);
    }

    public static void GetComponent<T>(this MonoBehaviour obj, ref T component, string path) where T : Component
    {
        GetComponent(obj.transform, ref component, path);
    }

    // The out forms of the two lookups above (a Component, so that their signatures differ from the ref forms).
    public static void TryGetComponent<T>(this Component obj, out T component, string path) where T : Component
    {
        // An out parameter must be assigned before it can be passed by ref, so it starts as null
        // and stays null when the child is missing.
        component = null;
        TryGetComponent(obj.transform, ref component, path);
    }

    public static void GetComponent<T>(this Component obj, out T component, string path) where T : Component
    {
        component = null;
        GetComponent(obj.transform, ref component, path);
    }

    /// <summary>
    /// Transform.Find takes a relative path such as "Panel/Icon". A missing child leaves component
    /// as it was.
    /// </summary>
    public static void TryGetComponent<T>(this Transform obj, ref T component, string path) where T : Component
    {
        var child = obj.Find(path);

        if (child != null)
            component = child.GetComponent<T>();
    }

    /// <summary>
    /// Asserts that the child exists and that it carries the component.
    /// </summary>
    public static void GetComponent<T>(this Transform obj, ref T component, string path) where T : Component
    {
        var child = obj.Find(path);
        HdDebug.Assert(child != null, string.Format("{0}: Can find child with path {1}", obj.gameObject.name, path));
        component = child.GetComponent<T>();
        HdDebug.Assert(component != null,
            string.Format("{0}: Can find component: {1} on child {2}", obj.gameObject.name, typeof (T), path));
    }

    /// <summary>
    /// These position setters work in world space and return the transform for chaining; the Local
    /// variants below change localPosition instead.
    /// </summary>
    public static Transform SetX(this Transform t, float x)
    {
        var pos = t.position;
        t.position = new Vector3(x, pos.y, pos.z);
        return t;
    }

    public static Transform SetY(this Transform t, float y)
    {
        var pos = t.position;
        t.position = new Vector3(pos.x, y, pos.z);
        return t;
    }

    public static Transform SetZ(this Transform t, float z)
    {
        var pos = t.position;
        t.position = new Vector3(pos.x, pos.y, z);
        return t;
    }

    public static Transform SetLocal(this Transform t, float x, float y, float z)
    {
        t.localPosition = new Vector3(x, y, z);
        return t;
    }

    public static Transform SetLocalX(this Transform t, float x)
    {
        var pos = t.localPosition;
        t.localPosition = new Vector3(x, pos.y, pos.z);
        return t;
    }

    public static Transform SetLocalY(this Transform t, float y)
    {
        var pos = t.localPosition;
        t.localPosition = new Vector3(pos.x, y, pos.z);
        return t;
    }

    public static Transform SetLocalZ(this Transform t, float z)
    {
        var pos = t.localPosition;
        t.localPosition = new Vector3(pos.x, pos.y, z);
        return t;
    }

    /// <summary>
    /// The single-axis Euler setters read eulerAngles back for the axes they keep, and Unity
    /// returns those in 0..360. The kept values can therefore differ in form from what was set
    /// while still describing the same rotation.
    /// </summary>
    public static Transform SetAngle(this Transform t, float x, float y, float z)
    {
        t.eulerAngles = new Vector3(x, y, z);
        return t;
    }

    public static Transform SetAngleX(this Transform t, float x)
    {
        var pos = t.eulerAngles;
        t.eulerAngles = new Vector3(x, pos.y, pos.z);
        return t;
    }

    public static Transform SetAngleY(this Transform t, float y)
    {
        var pos = t.eulerAngles;
        t.eulerAngles = new Vector3(pos.x, y, pos.z);
        return t;
    }

    public static Transform SetAngleZ(this Transform t, float z)
    {
        var pos = t.eulerAngles;
        t.eulerAngles = new Vector3(pos.x, pos.y, z);
        return t;
    }

    public static Transform SetScale(this Transform t, float x, float y, float z)
    {
        t.localScale = new Vector3(x, y, z);
        return t;
    }

    public static Transform SetScaleX(this Transform t, float x)
    {
        var scale = t.localScale;
        t.localScale = new Vector3(x, scale.y, scale.z);
        return t;
    }

    public static Transform SetScaleY(this Transform t, float y)
    {
        var scale = t.localScale;
        t.localScale = new Vector3(scale.x, y, scale.z);
        return t;
    }

    public static Transform SetScaleZ(this Transform t, float z)
    {
        var scale = t.localScale;
        t.localScale = new Vector3(scale.x, scale.y, z);
        return t;
    }

    public static Color SetA(this Color color, float a)
    {
        return new Color(color.r, color.g, color.b, a);
    }

    /// <summary>
    /// Works on the set of enabled keywords, so duplicates collapse. The off keyword is removed
    /// before the on keyword is added, so passing the same keyword for both leaves it on. The order
    /// of the keyword list is not kept.
    /// </summary>
    public static void ToggleKeyword(this Material m, string turnOnKeyword, string turnOffKeyword)
    {
        // Turn on the setting keyword.
        var words = new HashSet<string>(m.shaderKeywords);
        words.Remove(turnOffKeyword);
        words.Add(turnOnKeyword);
        m.shaderKeywords = words.ToArray();
    }

    /// <summary>
    /// Any exception from string.Format, such as a bad placeholder or too few arguments, yields a
    /// fixed marker text instead.
    /// </summary>
    public static string SafeFormat(string format, params object[] args)
    {
        try
        {
            return string.Format(format, args);
        }
        catch
        {
            return "INVALID FORMAT";
        }
    }

    /// <summary>
    /// Returns false and leaves str unchanged when it does not start with prefix.
    /// </summary>
    public static bool TryRemovePrefix(ref string str, string prefix)
    {
        if (!str.StartsWith(prefix))
            return false;

        str = str.Substring(prefix.Length);
        return true;
    }

    public static void RemovePrefix(ref string str, string prefix)
    {
        TryRemovePrefix(ref str, prefix);
    }

    public static string WithoutPrefix(this string str, string prefix)
    {
        TryRemovePrefix(ref str, prefix);
        return str;
    }

    /// <summary>
    /// Example: "Enemy(Clone)" with "(Clone)" becomes "Enemy".
    /// </summary>
    public static bool TryRemovePostfix(ref string str, string postfix)
    {
        if (!str.EndsWith(postfix))
            return false;

        str = str.Substring(0, str.Length - postfix.Length);
        return true;
    }

    public static void RemovePostfix(ref string str, string postfix)
    {
        TryRemovePostfix(ref str, postfix);
    }

    public static string WithoutPostfix(this string str, string postfix)
    {
        TryRemovePostfix(ref str, postfix);
        return str;
    }

    /// <summary>
    /// IComparer wrapper so natural ordering can be passed to List.Sort and similar methods.
    /// </summary>
    public class NaturalComparer : IComparer<string>
    {
        public int Compare(string a, string b)
        {
            return CompareNatural(a, b);
        }
    }

    /**
     * Compares two strings in a natural way. Makes 10 greater than 9.
     */

    public static int CompareNatural(string strA, string strB)
    {
        // Equal strings, including two nulls, compare equal at once.
        if (strA == strB) return 0;

        // a and b advance separately through the two strings. indexDiff records the first number
        // written with different counts of leading zeros, and it is used only as a final
        // tie-breaker.
        int a = 0;
        int b = 0;
        int indexDiff = 0;

        while (a < strA.Length && b < strB.Length)
        {
            bool isDigitA = IsDigit(strA[a]);
            bool isDigitB = IsDigit(strB[b]);

            //if exactly one of them is a digit
            if (isDigitA != isDigitB)
            {
                // if they are the first chars of the strings, case insensitive compare
                if (a == 0 && b == 0)
                {
                    return string.Compare(strA, strB, StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    //else return the digit
                    return isDigitA ? -1 : 1;
                }
            }

            // A text run extends to the next digit or to the end. Runs are compared whole,
            // ignoring case, so "File" and "file" are equal and the walk moves on to the numbers.
            if (!isDigitA && !isDigitB)
            {
                //if both are NOT digits
                //find the next digit or end
                int tempA = a + 1;
                int tempB = b + 1;
                while (tempA < strA.Length && !IsDigit(strA[tempA])) tempA++;
                while (tempB < strB.Length && !IsDigit(strB[tempB])) tempB++;
                //case insensitive compare
                int tempDiff = string.Compare(strA.Substring(a, tempA - a), strB.Substring(b, tempB - b), StringComparison.OrdinalIgnoreCase);
                if (tempDiff != 0)
                {
                    return tempDiff;
                }
                else
                {
                    a = tempA;
                    b = tempB;
                    continue;
                }
            }


            /*********************
            * 				 *
            * if we get here, both are digits   *
            *                   *
            *********************/

            //compare as decimal ignoring leading zeros (separately)
            //so  15 == 015
            //decimals can be longer than int or long so compare as strings

            //find first non zero
            bool nzA = false;
            bool nzB = false;

            // Skips leading zeros. If the run is all zeros, the index stops on the first non-digit
            // or at the end, with the flag still false.
            do
            {
                if (strA[a] != '0')
                {
                    nzA = true;
                }
                else
                {
                    a++;
                }
            } while (!nzA && a < strA.Length && IsDigit(strA[a]));

            do
            {
                if (strB[b] != '0')
                {
                    nzB = true;
                }
                else
                {
                    b++;
                }
            } while (!nzB && b < strB.Length && IsDigit(strB[b]));


            //if a digit and b not we know it is bigger (123 > 0z0)
            //rember that numbers like 000 are also digits
            // so if one is the case we need to deal with it
            if (nzA != nzB)
            {
                // An all-zero run is smaller than any run with a nonzero digit.
                return !nzA ? -1 : 1;
            }
            else if (nzA)
            {
                //compare digits char by char until different or end of string
                //rember that a is not equal to b at this point - need to compare all non zero digits
                int masterDiff = 0;

                // Walks both digit runs in step and remembers only the first differing digit.
                while (a < strA.Length && b < strB.Length && IsDigit(strA[a]) && IsDigit(strB[b]))
                {
                    if (strA[a] != strB[b] && masterDiff == 0)
                    {
                        //if one is biger than the other record the diff
                        //we don't return it as 123 can be less than 99 with string compare as 1 < 9
                        //even if 123456 is longer than 99999
                        // we are working with decimals so 12 leading zeros is the same as 2 leading
                        masterDiff = strA[a] >= strB[b] ? 1 : -1;
                    }

                    a++;
                    b++;
                }

                bool aa = a < strA.Length && IsDigit(strA[a]);
                bool ba = b < strB.Length && IsDigit(strB[b]);

                // A run that still has digits is longer and so larger. "9" against "10" leaves
                // digits only in the second, so "file9" sorts before "file10".
                if (aa != ba)
                {
                    return !aa ? -1 : 1;
                }
                // if number is same length and we found a diff return it
                else if (masterDiff != 0)
                {
                    return masterDiff;
                }
            }

            // if not we need to save the difference for later
            // as 0001 < 001 < 01 < 1

            if (a != b && indexDiff == 0)
            {
                //record index diff
                indexDiff = a <= b ? 1 : -1;
            }
        }

        //if we get here one string is longer than the other
        if (a < strA.Length || b < strB.Length)
        {
            // When all runs matched, the string with characters left over is larger, e.g. "a1"
            // comes before "a1b".
            return a >= strA.Length ? -1 : 1;
        }

        //if we get here there is not difference but 0000001 < 0001 so we have filed it earlier
        if (indexDiff != 0)
        {
            // Trace for "01" against "1": the zero skip leaves a at 2 and b at 1 after the digits,
            // so a > b and indexDiff becomes -1.
            return indexDiff;
        }

        //if we got here all must be the same (not really necessary but just to be safe)
        return 0;
    }

    /// <summary>
    /// Accepts ASCII digits only, unlike char.IsDigit, which also accepts other Unicode decimal
    /// digits.
    /// </summary>
    public static bool IsDigit(char c)
    {
        return !(c < '0' || c > '9');
    }

    /// <summary>
    /// Splits on whole strings and keeps empty entries, so "a,,b" gives three parts.
    /// </summary>
    public static string[] Split(this string str, params string[] dividers)
    {
        return str.Split(dividers, StringSplitOptions.None);
    }

    /// <summary>
    /// Empty input gives an empty string, and the divider goes only between elements.
    /// </summary>
    public static string Implode<T>(this IEnumerable<T> array, string divider, Func<T, string> elemToString)
    {
        string res = string.Empty;
        bool firstElement = true;

        foreach (var val in array)
        {
            if (!firstElement)
            {
                res += divider;
            }
            else
                firstElement = false;

            res += elemToString(val);
        }

        return res;
    }

    /// <summary>
    /// Parses a choice spec. "N:a/b/c" makes N picks from the distinct names. A bare number "N"
    /// gives N entries of "any", and an empty string gives none. Any other text gives one pick from
    /// its slash-separated names. int.Parse throws on a bad count.
    /// </summary>
    public static List<string> MakeChoice(string input)
    {
        int n = 1;
        string s = input;

        var splitN = Split(input, ":");

        if (splitN.Length >= 2)
        {
            // Text after a second colon is ignored.
            n = int.Parse(splitN[0]);
            s = splitN[1];
        }
        else
        {
            if (input.All(c => IsDigit(c)))
            {
                // Argument is multiplication, do it.
                return Enumerable.Range(0, input != string.Empty ? int.Parse(input) : 0).Select(n2 => "any").ToList();
            }
        }

        var valList = Split(s, "/").ToHashSet();

        var finalList = new List<string>();

        for (int i = 0; i < n; i++)
        {
            var actual = valList.RandomFrom();

            // A picked name is withdrawn only once the picks still to make fit into the remaining
            // names. So the last picks are distinct, and when N is at least the number of names,
            // every name appears. Example "5:a/b": the first three picks may repeat, and the last
            // two are a and b in some order.
            if (n - i <= valList.Count)
            {
                // Делаем блюдо рандомным только если количество блюд
                // на данный момент совпадает или ещё не успело исчерпаться по количеству
                // одинаковых имен!
                // Т.е. по сути допускаем вариант CAT:1/2/3/4/3/2 , где будет 200% шанс на 
                // 3 и 2 и в итоге такой расклад на 4 стимпака.
                valList.Remove(actual);
            }

            finalList.Add(actual);
        }

        return finalList;
    }

    /// <summary>
    /// "a, b,c" becomes ["a", "b", "c"]. Only a comma followed by exactly one space is normalized,
    /// so extra spaces stay in the items. Null or empty input gives an empty array.
    /// </summary>
    public static string[] HumanListToArray(this string text)
    {
        if (!string.IsNullOrEmpty(text))
        {
            string[] result = text.Trim().Replace(", ", ",").Split(",");
            return result;
        }
            
        return new string[0];
    }
    
    public static List<string> HumanListToList(this string text)
    {

        if (!string.IsNullOrEmpty(text))
        {
            List<string> result = text.Trim().Replace(", ", ",").Split(",").ToList();
            return result;
        }

        return new List<string>();
        
    }
    
    /// <summary>
    /// Items are written as "weight name", or just "name" for weight 1: "2 apple, pear" gives
    /// {apple: 2, pear: 1}. The weight is parsed with the invariant culture, so "0.5" works, and a
    /// repeated name throws from ToDictionary.
    /// </summary>
    public static Dictionary<string, float> HumanListToDict(this string text)
    {
        var list = HumanListToList(text);
        return list.ToDictionary(s => s.Contains(" ") ? s.Split(" ")[1] : s, s => !s.Contains(" ") ? 1.0f : Convert.ToSingle(s.Split(" ")[0], CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Parses "name(arg; arg)" items: "fire(10; 2), ice" gives {fire: [10, 2], ice: []}. Commas
    /// split the items first, so arguments are separated by semicolons. Any parse failure,
    /// including a repeated name, yields an empty dictionary.
    /// </summary>
    public static Dictionary<string, List<string>> HumanModsToDictionary(this string mods)
    {
        try
        {
            var list = HumanListToList(mods);
            return list.ToDictionary(
                m => m.Contains("(") ? m.Split("(")[0].Trim() : m.Trim(),
                m => m.Contains("(") ?
                    m.Split(new[] {"(", ")"}).ElementAt(1).Split(new[] {";", "; "})
                        .Select(v => v.Trim()).ToList()
                    : new List<string>());
        }

        catch (Exception e)
        {
            return new Dictionary<string, List<string>>();
        }
    }

    /// <summary>
    /// An underscore goes before each capital, everything is lowercased, and outer underscores are
    /// then trimmed: "MyValueX" gives "my_value_x", and "HTTPCode" gives "h_t_t_p_code".
    /// </summary>
    public static string CamelCaseToUnderscore(string str)
    {
        var res = new StringBuilder();

        foreach (char c in str)
        {
            if (Char.IsUpper(c))
            {
                res.Append("_");
            }

            res.Append(Char.ToLower(c));
        }

        return res.ToString().Trim('_');
    }

    public static string ToStringShort(this object value)
    {
        return ToStringShort(value.ToString());
    }

    /// <summary>
    /// Keeps the text after the first '+', which turns a nested type name such as "Outer+Inner"
    /// into "Inner".
    /// </summary>
    public static string ToStringShort(string str)
    {
        return str.Contains('+') ? str.Substring(str.IndexOf('+') + 1) : str;
    }

    /// <summary>
    /// Rounds each component to a whole number.
    /// </summary>
    public static string ToStringShort(Vector3 v)
    {
        return string.Format("{0:0},{1:0},{2:0}", v.x, v.y, v.z);
    }

    /// <summary>
    /// Reads up to three comma-separated invariant-culture floats. Missing components stay 0 and
    /// extra ones are ignored, while any unreadable component makes the whole result zero. "1.5,2"
    /// gives (1.5, 2, 0).
    /// </summary>
    public static Vector3 StringToVector(string s)
    {
        var str = Split(s, ",");
        if (str.Length == 0) return Vector3.zero;
        var res = Vector3.zero;

        for (int i = 0; i < Mathf.Min(str.Length, 3); i++)
        {
            float buff = 0.0f;

            if (float.TryParse(str[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out buff))
                res[i] = buff;
            else
            {
                return Vector3.zero;
            }
        }

        return res;
    }

    /// <summary>
    /// Fills r, g and b only; alpha keeps Color.black's 1. Parsing uses the current culture, unlike
    /// StringToVector.
    /// </summary>
    public static Color RGBAFromString(string s)
    {
        var str = Split(s, ",");
        if (str.Length == 0) return Color.black;
        var res = Color.black;

        for (int i = 0; i < Mathf.Min(str.Length, 3); i++)
        {
            float buff = 0.0f;

            if (float.TryParse(str[i], out buff))
                res[i] = buff;
            else
            {
                return Color.black;
            }
        }

        return res;
    }

    /// <summary>
    /// Copies the material into a new instance and swaps its shader, leaving the original
    /// untouched.
    /// </summary>
    public static Material NewMaterial(this Material mat, Shader shader)
    {
        var res = new Material(mat);
        res.shader = shader;
        return res;
    }

    /// <summary>
    /// Clears the Find and QuickFindChild caches and all DoRarely timestamps, so every DoRarely
    /// name fires again on its next call.
    /// </summary>
    public static void ClearCaches()
    {
        ResetFindChild();
        ResetFind();
        rarelyMap.Clear();
    }

    /// <summary>
    /// Snaps to the nearest navigation mesh point within 5 units over all areas. On failure,
    /// position is left as it was and false is returned.
    /// </summary>
    public static bool SamplePosition(ref Vector3 position)
    {
        NavMeshHit meshHit;
        NavMesh.SamplePosition(position, out meshHit, 5, -1);

        if (!meshHit.hit)
            return false;

        position = meshHit.position;
        return true;
    }

    public static Vector3 SamplePosition(Vector3 position)
    {
        SamplePosition(ref position);
        return position;
    }

    public static void PlaceOnNavMesh(this GameObject obj)
    {
        var pos = obj.transform.position;

        if (SamplePosition(ref pos))
            obj.transform.position = pos;
    }

    public static bool FindPath(Vector3 from, Vector3 to, out NavMeshPath path)
    {
        return FindPath(from, to, out path, false, true);
    }

    /// <summary>
    /// Tries the raw points first. On failure it snaps to onto the mesh and retries, then does the
    /// same for from, each at most once, so there are at most three path calculations. A failed
    /// snap ends the search with false.
    /// </summary>
    public static bool FindPath(Vector3 from, Vector3 to, out NavMeshPath path, bool sampleFrom, bool sampleTo)
    {
        path = new NavMeshPath();

        while (true)
        {
            bool foundPath = NavMesh.CalculatePath(from, to, -1, path);

            if (foundPath)
                return true;

            if (sampleTo)
            {
                sampleTo = false;

                if (!SamplePosition(ref to))
                    return false;
            }
            else if (sampleFrom)
            {
                sampleFrom = false;

                if (!SamplePosition(ref from))
                    return false;
            }
            else
                return false;
        }
    }

    /// <summary>
    /// -1 signals that no path was found.
    /// </summary>
    public static float CalcNavDistance(Vector3 from, Vector3 to)
    {
        NavMeshPath path;
        return !FindPath(from, to, out path) ? -1f : PathHelper.GetPathLength(path);
    }

    /// <summary>
    /// Returns the first element that is a V, cast to V, or null.
    /// </summary>
    public static V FirstOfType<V, T>(this IEnumerable<T> en) where V : class
    {
        return en.FirstOrDefault(e => e is V) as V;
    }

    public static V FirstOfType<V, T>(this IEnumerable<T> en, Func<V, bool> predicate) where V : class
    {
        return en.FirstOrDefault(e => e is V && predicate(e as V)) as V;
    }

    /// <summary>
    /// Projects point onto the line, then clamps to the ends. Example: segment (0,0,0)-(10,0,0) and
    /// point (4,3,0) give d = 40, len = 100, r = 0.4, result (4,0,0). A zero-length segment returns
    /// from.
    /// </summary>
    public static Vector3 ClosestPointOnSegment(this Vector3 point, Vector3 from, Vector3 to)
    {
        var segment = to - from;
        var vp = point - from;
        var d = Vector3.Dot(vp, segment);
        if (d <= 0) return from;
        var len = Vector3.Dot(segment, segment);
        if (len <= d) return to;
        var r = d/len;
        return from + r*segment;
    }

    public static float GetPerformanceTime()
    {
        return 0;
    }

    /// <summary>
    /// ServerTime reports DateTime.MinValue when it has no time.
    /// </summary>
    public static bool IsServerTimeAvailable()
    {
        return ReliableUtcNow != DateTime.MinValue;
    }

    public static DateTime ReliableUtcNow
    {
        get
        {
            return ServerTime.GetCurrentUTCTime();
        }
    }

    /// <summary>
    /// Falls back to the local UTC clock when no server time is available; each read asks
    /// ServerTime twice.
    /// </summary>
    public static DateTime UnReliableUtcNow
    {
        get
        {
            return !IsServerTimeAvailable() ? DateTime.UtcNow : ReliableUtcNow;
        }
    }

    /// <summary>
    /// For a day or more, shows the whole days through the localization format followed by
    /// hh:mm:ss, or the days alone when full is false. Below one day, a negative span shows
    /// 00:00:00. Example: 1 day 2:03:04 gives the localized "1 days" text followed by 02:03:04.
    /// </summary>
    public static string ToRBCStyleString(this TimeSpan ts, bool full = true)
    {
        if (ts.Days > 0)
        {
            if (full)
                return string.Format("{0} {1:D2}:{2:D2}:{3:D2}",
                    Singleton<HdLocalizationManager>.Instance.LocalizeFormat("{0} days", new object[] {ts.Days}),
                    ts.Hours, ts.Minutes, ts.Seconds);
            else
                return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("{0} days", new object[] {ts.Days});
        }
        else
        {
            if (ts.Ticks < 0L)
                return "00:00:00";

            return string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
        }
    }

    /// <summary>
    /// Sums each character times 31, XORed with the character's distance from the end, so the same
    /// characters in a different order usually hash differently; overflow wraps. Example: "ab"
    /// gives (97*31 ^ 1) + (98*31 ^ 0) = 3006 + 3038 = 6044.
    /// </summary>
    public static int JenkinsHash(string s)
    {
        int hash = 0;

        for (int i = 0; i != s.Length; ++i)
            hash += ((s[i]*31) ^ (s.Length - (i + 1)));

        return hash;
    }

    public static void Swap<T>(ref T lhs, ref T rhs)
    {
        T t = lhs;
        lhs = rhs;
        rhs = t;
    }

    /// <summary>
    /// Returns the next declared value, wrapping from the last back to the first. The order follows
    /// Enum.GetValues, which sorts by underlying value.
    /// </summary>
    public static T IterateEnum<T>(T e)
        where T : struct, IConvertible
    {
        T[] vals = (T[]) Enum.GetValues(e.GetType());

        return vals[(Array.IndexOf(vals, e) + 1)%vals.Length];
    }

    public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source)
    {
        return new HashSet<T>(source);
    }

    /// <summary>
    /// Returns the vector from the closest point on segment AB to point; its length is the
    /// distance. projectionInSegment is true only when the projection falls strictly between A and
    /// B.
    /// </summary>
    public static Vector3 DistanceToSegment(Vector3 point, Vector3 pA, Vector3 pB, out bool projectionInSegment)
    {
        Vector3 ab = pB - pA;
        Vector3 pointFromA = point - pA;
        float dot = Vector3.Dot(ab, pointFromA);
        float abLen = Vector3.Dot(ab, ab);
        projectionInSegment = false;

        if (dot <= 0)
        {
            return point - pA;
        }

        if (abLen <= dot)
        {
            return point - pB;
        }

        projectionInSegment = true;

        float r = dot/abLen; //dot(p, q)/||q||^2;

        Vector3 projection = pA + ab*r;
        return point - projection;
    }

    public static void Invert(ref bool b)
    {
        b = !b;
    }
    
    /// <summary>
    /// Makes the transform face the same way as the main camera, when a scene and a camera exist.
    /// </summary>
    public static void RotateToCamera(Transform transform)
    {
        if (Scene.Exists() && Scene.MainCamera != null)
        {
            transform.forward = Scene.MainCamera.transform.forward;
        }
    }

    public static string BuildTag()
    {
        return Zenmetor.UnityBuildSystem.BuildInfo.buildTag;
    }

    /// <summary>
    /// Local time in ISO 8601 form with its UTC offset, formatted with the invariant culture.
    /// </summary>
    public static string IsoTime()
    {
        return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
    }

    public static Color ColorFromBytes(byte r, byte g, byte b, byte a)
    {
        return new Color((float)r / 255.0f, (float)g / 255.0f, (float)b / 255.0f, (float)a / 255.0f);
    }

    /// <summary>
    /// Reads the first six hex digits after an optional '#', and alpha is always 1. "#FF8000" gives
    /// (1, 0.502, 0, 1).
    /// </summary>
    public static Color ColorFromHex(string hex)
    {
        hex = hex.TrimStart('#');
        
        return new Color(Convert.ToInt32(hex.Substring(0, 2), 16) / 255.0f,
            Convert.ToInt32(hex.Substring(2, 2), 16) / 255.0f,
            Convert.ToInt32(hex.Substring(4, 2), 16) / 255.0f, 1.0f);

    }
        
    /// <summary>
    /// Expects "r, g, b" with values from 0 to 255, and any other count gives white.
    /// Convert.ToSingle uses the current culture.
    /// </summary>
    public static Color ColorFromRgb(string rgb)
    {

        var rgbList = HumanListToList(rgb).Select(c => Convert.ToSingle(c)).ToList();

        if (rgbList.Count != 3)
        {
            return Color.white;
        }

        return new Color(rgbList[0] / 255.0f, rgbList[1] / 255.0f, rgbList[2] / 255.0f, 1.0f);

    }

    public static Color ColorFromString(string str)
    {
        return str.StartsWith("#") ? ColorFromHex(str) : ColorFromRgb(str);
    }
    
        /// <summary>
        /// Replaces the sc, hc and rp tokens with their symbol, wrapped in its color and followed
        /// by a switch back to white. Tier tokens become "{}" and set up the icon, and other tokens
        /// pass through unchanged. With several tier tokens, the last one sets the icon.
        /// </summary>
        public static string[] GetTipsParams(string textParams, UISpriteCustom icon)
    {
        string[] tipsParams = textParams.Trim().Replace(", ", ",").Split(",");

        for (int i = 0; i < tipsParams.Length; i++)
        {
            switch (tipsParams[i])
            {
                case "sc":
                    tipsParams[i] = UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol +
                                    UIUtil.ToNGUIString(Color.white);
                    break;
                case "hc":
                    tipsParams[i] = UIUtil.ToNGUIString(UIUtil.HcColor) + UIUtil.HcSymbol +
                                    UIUtil.ToNGUIString(Color.white);
                    break;
                case "rp":
                    tipsParams[i] = UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol +
                                    UIUtil.ToNGUIString(Color.white);
                    break;
                case "t*":
                    UIUtil.SetupTierIcon(icon, 0);
                    tipsParams[i] = "{}";
                    break;
                case "t1":
                    UIUtil.SetupTierIcon(icon, 1);
                    tipsParams[i] = "{}";
                    break;
                case "t2":
                    UIUtil.SetupTierIcon(icon, 2);
                    tipsParams[i] = "{}";
                    break;
                case "t3":
                    UIUtil.SetupTierIcon(icon, 3);
                    tipsParams[i] = "{}";
                    break;
                case "t4":
                    UIUtil.SetupTierIcon(icon, 4);
                    tipsParams[i] = "{}";
                    break;
                case "t5":
                    UIUtil.SetupTierIcon(icon, 5);
                    tipsParams[i] = "{}";
                    break;
    }
        }

        return tipsParams;
    }

    /// <summary>
    /// Supported targets are string, int, float and double, and others throw. float and double
    /// parse with the invariant culture, int with the current one.
    /// </summary>
    public static T ConvertGeneric<T>(string str)
    {
        if (typeof(T) == typeof(string))
            return (T)(object)str;

        if (typeof(T) == typeof(int))
            return (T)(object)int.Parse(str);

        if (typeof(T) == typeof(float))
            return (T)(object)float.Parse(str, CultureInfo.InvariantCulture);

        if (typeof(T) == typeof(double))
            return (T)(object)double.Parse(str, CultureInfo.InvariantCulture);

        throw new Exception(string.Format("convertion to '{0}' failed", typeof(T).Name));
    }

    /// <summary>
    /// Calls action once per delegate in the invocation list, most recently added first. T must be
    /// a delegate type for the cast to work.
    /// </summary>
    public static void ReversedCall<T>(this T deleg, Action<T> action)
    {
        var list = ((object)deleg as Delegate).GetInvocationList().Cast<T>().Reverse().ToList();

        list.ForEach(f =>
        {
            action(f);
        });
    }

    /// <summary>
    /// Concatenates a1 and then a2 into a new array.
    /// </summary>
    public static byte[] CombineBlocks(byte[] a1, byte[] a2)
    {
        var result = new byte[a1.Length + a2.Length];
        Buffer.BlockCopy(a1, 0, result, 0, a1.Length);
        Buffer.BlockCopy(a2, 0, result, a1.Length, a2.Length);
        return result;
    }

    /// <summary>
    /// Concatenates all the arrays, in argument order, into a new array.
    /// </summary>
    public static byte[] CombineBlocks(params byte[][] arrays)
    {
        var result = new byte[arrays.Sum(a => a.Length)];
        int offset = 0;

        foreach (byte[] a in arrays)
        {
            Buffer.BlockCopy(a, 0, result, offset, a.Length);
            offset += a.Length;
        }

        return result;
    }
}
