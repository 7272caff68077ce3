using System;

namespace TormeNia.Main
{
    /**
     * One entry of a download site's price list: the licence types it sells and how to buy it
     */
    public class MyModulePrice
    {
        public string title; // HTML
        public string priceDescription; // HTML
        public MyVector sharewareTypeV = new MyVector(); // string
        public MyVector buyV = new MyVector(); // MyModulePriceBuy

        public MyVector getValidBuys()
        {
            MyVector ret = new MyVector();
            for (int i = 0; i < buyV.size(); i++)
            {
                MyModulePriceBuy buy = (MyModulePriceBuy)buyV.get(i);
                // A buy can be used when it has a shop URL and its platform condition fits.
                if (!MyUtilBase.isEmpty(buy.buy) && MyDownloadSite.isPlatformOk(buy.platform, buy.notPlatform))
                {
                    ret.add(buy);
                }
            }
            return ret;
        }

        public bool hasValidBuy()
        {
            return getFirstValidBuy() != null;
        }

        public MyModulePriceBuy getFirstValidBuy()
        {
            MyVector validBuys = getValidBuys();
            if (validBuys.size() == 0)
            {
                return null;
            }
            return (MyModulePriceBuy)validBuys.get(0);
        }
    }
}
