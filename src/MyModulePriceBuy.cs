using System;

namespace TormeNia.Main
{
    /**
     * One way to buy a price entry (PayPal, ShareIt, Google, web shop)
     */
    public class MyModulePriceBuy
    {
        public string buy; // shop URL with [EMAIL] and [FULLNAME] placeholders, "&" kept as "&amp;"
        public string buyType;
        public string buyMainText;
        public string buySubText;
        public string buyPricePlusText;
        public string price; // net price, e.g. "19.90"
        public string currency;
        public string vat; // percent, e.g. "19"
        public string platform;
        public string notPlatform;

        /// <summary>
        /// The price with two decimals and the currency, e.g. "19.90 EUR"; withVAT adds the VAT to
        /// the net price, withPlusVATText appends getPlusVATStr().
        /// </summary>
        public string getPriceStr(bool withVAT, bool withPlusVATText)
        {
            float value = MyUtilBase.stringToFloat(price, 0f);
            if (withVAT)
            {
                value = value * (100f + MyUtilBase.stringToFloat(vat, 0f)) / 100f;
            }
            string ret = MyUtilBase.floatToString(value, 2);
            if (!MyUtilBase.isEmpty(currency))
            {
                ret += " " + currency;
            }
            if (withPlusVATText)
            {
                string plusVATStr = getPlusVATStr();
                if (!MyUtilBase.isEmpty(plusVATStr))
                {
                    ret += " " + plusVATStr;
                }
            }
            return ret;
        }

        /// <summary>
        /// "+ 19% VAT" for a price without VAT, "" when the entry has no VAT.
        /// </summary>
        public string getPlusVATStr()
        {
            if (MyUtilBase.stringToFloat(vat, 0f) <= 0f)
            {
                return "";
            }
            return "+ " + vat + "% " + MyUtil.fordit("VAT");
        }
    }
}
