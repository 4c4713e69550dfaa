/*
 * Holds a set of weighted discount entries and draws one at random for a given daily tier. Entries
 * are appended through AddDiscount, and SumChances totals the weights eligible for a tier.
 * GetDiscount walks the same entries with a cumulative probability to choose a discount. It
 * returns 0 for players who have made any in-app purchase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DailyMissionsDiscountData
{
    public class DiscountData : BaseData
    {
        public string itemId;
        public float discount;
        public float chance;
        public int dailyTier;

        public DiscountData()
        {
        }
    }

    private Dictionary<string, DailyMissionsDiscountData.DiscountData> _discounts =
        new Dictionary<string, DailyMissionsDiscountData.DiscountData>(32);

    public DailyMissionsDiscountData(string id_)
    {
        id = id_;
    }

    public string id { get; private set; }

    public IEnumerable<DiscountData> GetAllDiscounts()
    {
        return _discounts.Values;
    }

    public void AddDiscount(DiscountData discount)
    {
        // Keys are the running count as a string ("0", "1", ...), so they stay unique as long as
        // nothing removes entries.
        _discounts.Add(string.Empty + _discounts.Count, discount);
    }

    public float SumChances(int tier)
    {
        float num = 0f;
        foreach (KeyValuePair<string, DiscountData> current in _discounts)
        {
            // An entry counts for a tier when its dailyTier equals that tier or is zero or
            // negative; a zero or negative dailyTier makes it apply to every tier.
            if (current.Value.dailyTier != tier && current.Value.dailyTier > 0)
            {
            }
            else
            {
                num += current.Value.chance;
            }
        }
        return num;
    }

    public float GetDiscount(int tier)
    {
        if (Main.Instance.Statistics.globalStatistics.iapsPurchased != 0)
        {
            return 0f;
        }
        float num = SumChances(tier);
        float value = UnityEngine.Random.value;
        float result = 0f;
        float num2 = 0f;
        foreach (KeyValuePair<string, DiscountData> current in _discounts)
        {
            if (current.Value.dailyTier != tier && current.Value.dailyTier > 0)
            {
            }
            else
            {
                // Each eligible entry adds its share of the total weight. With chances 1 and 3 the
                // running sum is 0.25 and then 1.0, so a random value of 0.6 selects the second
                // discount. If the weights sum to zero, the first eligible entry reaches 1 and is
                // chosen. With no eligible entries the result stays 0.
                num2 += ((num > 0f) ? (current.Value.chance / num) : 1f);
                if (value <= num2)
                {
                    result = current.Value.discount;
                    break;
                }
            }
        }
        return result;
    }
}
