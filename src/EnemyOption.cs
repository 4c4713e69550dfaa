/*
 * Applies one named enemy option by routing its value into one of four static tuning properties.
 * Process parses the value as a float through Util.ConvertGeneric and ignores names outside the
 * four known ones. Because the properties are static, every EnemyOption writes to the same shared
 * settings, and the last processed option for a name wins.
 */
using System.Collections.Generic;

public class EnemyOption : BaseOption
{
    private static Dictionary<string, int> sSwtichMap;
    
    public static float damageToMovingRatio { get; private set; }
    public static float shootOnMoveAccuracyPenalty { get; private set; }
    public static float coveredInAccurayPenalty { get; private set; }
    public static float movingTargetAccuracyPenalty { get; private set; }

    public override void Process()
    {
        var n = this.name;
        if (n != null)
        {
            if (sSwtichMap == null)
            {
                // The name-to-case map is built once on first use and then shared by all
                // instances.
                sSwtichMap = new Dictionary<string, int>(4) {
                    { "damageToMovingRatio", 0 },
                    { "shootOnMoveAccuracyPenalty", 1 },
                    { "coveredInAccurayPenalty", 2 },
                    { "movingTargetAccuracyPenalty", 3 }
                };
            }
            int i;
            if (sSwtichMap.TryGetValue(n, out i))
            {
                switch (i)
                {
                    case 0:
                        damageToMovingRatio = Util.ConvertGeneric<float>(this.value); break;
                    case 1:
                        shootOnMoveAccuracyPenalty = Util.ConvertGeneric<float>( this.value ); break;
                    case 2:
        			    coveredInAccurayPenalty = Util.ConvertGeneric<float>( this.value ); break;
                    case 3:
		        	    movingTargetAccuracyPenalty = Util.ConvertGeneric<float>( this.value ); break;
                }
            }
        }
    }
}
