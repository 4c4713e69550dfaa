/*
 * Holds one timed sale of a weapon: start and end text, showcase margins in days, a tier range,
 * price and discount. StartSaleDate and EndSaleDate parse their text lazily and cache the result,
 * with MaxValue and MinValue marking "not parsed yet". The showcase dates, IsValidEvent and
 * GetRemainingTime are all computed from those two cached dates.
 */
using System;
using UnityEngine;

public class SaleItemData : BaseDataWithDLC
{
    public string weaponId;
    public string startDate;
    public string endDate;
    public string eventType;
    private System.DateTime _StartSaleDate = System.DateTime.MaxValue ;
    private System.DateTime _EndSaleDate = System.DateTime.MinValue ;
    /// <summary>
    /// Widens the window by whole days: with showBeforeStartDate 3 the showcase starts three days
    /// before the sale; zero or negative gives the sale start itself, and the end side works the
    /// same way.
    /// </summary>
    public DateTime StartSaleShowCaseDate { get { return showBeforeStartDate <= 0 ? StartSaleDate :  StartSaleDate.AddDays(-showBeforeStartDate); } }  
    public DateTime EndSaleShowCaseDate { get { return showAfterEndDate <= 0 ? EndSaleDate : EndSaleDate.AddDays(showAfterEndDate); } }
    public int hiddenBeforeRegion;
    public int hiddenAfterRegion;
    public int showBeforeStartDate;
    public int showAfterEndDate;

    public int price;
    public string discountPercent;


    public System.DateTime StartSaleDate
    {
        get
        {
            if (_StartSaleDate == System.DateTime.MaxValue)
            {
                // Anything from the first '.' onward is dropped before parsing; text that still is
                // not a date makes Parse throw.
                string[] tmpArray = startDate.Split('.');
                if (tmpArray.Length > 0)
                {
                    _StartSaleDate = System.DateTime.Parse(tmpArray[0], null, System.Globalization.DateTimeStyles.AdjustToUniversal);
                }
                else
                {
                    _StartSaleDate = System.DateTime.Parse(startDate, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
                }
            }

            return _StartSaleDate;
        }
        // Assigning a date skips parsing; assigning MaxValue makes the next read parse startDate
        // again.
        set { _StartSaleDate = value; }
    }

    public System.DateTime EndSaleDate 
    {
        get
        {
            if (_EndSaleDate == System.DateTime.MinValue)
            {
                string[] tmpArray = endDate.Split('.');
                if (tmpArray.Length > 0)
                {
                    _EndSaleDate = System.DateTime.Parse(tmpArray[0], null, System.Globalization.DateTimeStyles.AdjustToUniversal);
                }
                else
                {
                    _EndSaleDate = System.DateTime.Parse(endDate, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
                }
            }
            return _EndSaleDate;
        }
        // Assigning MinValue makes the next read parse endDate again.
        set { _EndSaleDate = value; }
    }

    public int Discount
    {
        get
        {
            // discountPercent must be plain integer text such as "25"; a "%" sign or empty text
            // makes int.Parse throw.
            return int.Parse(discountPercent);
        }
    }

    public bool IsAvailableOnTier(int tier)
    {
        // Both bounds are inclusive: with hiddenBeforeRegion 2 and hiddenAfterRegion 5, tiers 2 to
        // 5 pass while 1 and 6 fail.
        return tier <= hiddenAfterRegion && tier >= hiddenBeforeRegion;
    }

    public bool IsValidEvent()
    {
        long ticksNow = Util.UnReliableUtcNow.Ticks;
        long startTicks = StartSaleDate.Ticks;
        long endTicks = EndSaleDate.Ticks; ;
        // Both ends are inclusive, so the event counts as valid at exactly the start tick and at
        // exactly the end tick.
        if (((ticksNow - startTicks) >= 0) && ((endTicks - ticksNow) >= 0))
        {
            return true;
        }
        return false;
    }

    public TimeSpan GetRemainingTime()
    {
        // Goes negative once the end date has passed; the raw difference is returned without
        // clamping.
        TimeSpan spend = EndSaleDate - Util.UnReliableUtcNow;
        return spend;
    }
}
