/*
 * Holds one in-app purchase item: its id, type and price in cents set at construction, plus the
 * store title, description, formatted price, decimal price and currency code that SetProductInfo
 * fills in later.
 */
using System;

public class IapItem
{
    public enum eType
    {
        Invalid,
        Currency,
        Pack,
    }

    /// <summary>
    /// Until SetProductInfo runs, title, description and formatted price are empty, the decimal
    /// price is zero and the currency code is USD.
    /// </summary>
    public IapItem(string id, eType type, decimal priceAsDecimal, string priceAsString, int priceInCents)
    {
        mId = id;
        mType = type;
        mPriceCents = priceInCents;
        mTitle = string.Empty;
        mDescription = string.Empty;
        mCurrencyCode = "USD";
        mPriceAsString = string.Empty;
        mPriceAsDecimal = 0.0m;
    }
    ~IapItem()
    {
    }

    /// <summary>
    /// Replaces all store fields at once; PriceInCents keeps its constructor value.
    /// </summary>
    public void SetProductInfo(string title, string desc, decimal priceAsDecimal, string priceAsString, string currencyCode)
    {
        mTitle = title;
        mDescription = desc;
        mCurrencyCode = currencyCode;
        mPriceAsDecimal = priceAsDecimal;
        mPriceAsString = priceAsString;
    }

    public string id { get { return mId; } }
    public string Title { get { return mTitle; } }
    public string Description { get { return mDescription; } }
    public string PriceAsString { get { return mPriceAsString; } }
    public int PriceInCents { get { return mPriceCents; } }
    public decimal PriceAsDecimal { get { return mPriceAsDecimal; } }
    public string CurrencyCode { get { return mCurrencyCode; } }
    public eType Type { get { return mType; } }

    private string mId;
    private eType mType;
    private string mTitle;
    private string mDescription;
    private string mCurrencyCode;
    private int mPriceCents;
    private decimal mPriceAsDecimal;
    private string mPriceAsString;
}
