/*
 * Builds a payment-method chooser for a priced module. The constructor joins the display names of
 * the price's shareware types into one heading. It then creates one clickable list item per valid
 * buy option, each showing a label, optional subtext, a provider logo and a price. Clicking an
 * item starts the web purchase for that option with the stored refresh callback and closes the
 * dialog, while the cancel button only closes it. Callers build it with the two-argument
 * constructor and then call show().
 */
using System;
using System.Windows;
using MahApps.Metro;
using LanguageResources;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using Technewlogic.WpfDialogManagement.Contracts;
using System.Windows.Media.Imaging;
using TormeNia.Main;


namespace TormeNia.Main
{
    /// <summary>
    /// Interaction logic for MyPayDialog.xaml
    /// </summary>
    public partial class MyPayDialog : UserControl
    {
        /// <summary>
        /// Designer-only constructor: it leaves Dialog, Price and RefreshRunnable unset, so show()
        /// relies on the two-argument constructor.
        /// </summary>
        public MyPayDialog()
        {
            InitializeComponent();
        }

        public ICustomContentDialog Dialog;
        Action RefreshRunnable;
        MyModulePrice Price { get; set; }

        public MyPayDialog(MyModulePrice price, Action refreshRunnable)
        {
            InitializeComponent();

            // The dialog wrapper is created before any content is filled in; the item click
            // handlers and the cancel handler all close through this same instance.
            Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(this, Technewlogic.WpfDialogManagement.DialogMode.None);

            this.Price = price;
            this.RefreshRunnable = refreshRunnable;

            string purchaseText = "";
            try
            {
                // Each type is mapped to a display name, and empty names are skipped before they
                // reach the set.
                MyHashSet<string> sharewareNameSet = new MyHashSet<string>();
                for (var i = 0; i < Price.sharewareTypeV.Count; i++)
                {
                    var stype = (string)Price.sharewareTypeV[i];
                    var sname = MyRegUtil.getSharewareName(stype);
                    if (!MyUtilBase.isEmpty(sname))
                    {
                        sharewareNameSet.Add(sname);
                    }
                }
                foreach (var sname in sharewareNameSet)
                {
                    purchaseText += sname + " + ";
                }
                // Removes the trailing " + " separator, so names A and B give "A + B + ", which
                // becomes "A + B". Any exception in this block is swallowed, and the heading then
                // shows whatever text had been built so far.
                purchaseText = purchaseText.substring(0, purchaseText.Length - 3);
            }
            catch { }
            PayTextView.Content = purchaseText;

            var validBuys = Price.getValidBuys();
            // Clears earlier children so only the items built below appear.
            BuyLayout.Children.Clear();
            for (var i = 0; i < validBuys.Count; i++)
            {
                #region build buy layout

                // Declared inside the loop, so each click handler below captures its own buy
                // rather than the last one.
                MyModulePriceBuy buy = (MyModulePriceBuy)validBuys[i];
                
                PriceBuyListItem mainPriceBuyListItem = new PriceBuyListItem();
                // The main line falls back to the raw buy type when no main text is set.
                if (MyUtilBase.isEmpty(buy.buyMainText))
                {
                    mainPriceBuyListItem.PayItemMainTextView.Text = buy.buyType;
                }
                else
                {
                    mainPriceBuyListItem.PayItemMainTextView.Text = buy.buyMainText;
                }
                if (MyUtilBase.isEmpty(buy.buySubText))
                {
                    mainPriceBuyListItem.PayItemSubTextView.Text = "";
                    mainPriceBuyListItem.PayItemSubTextView.Visibility = Visibility.Collapsed;
                }
                else
                {
                    mainPriceBuyListItem.PayItemSubTextView.Text = buy.buySubText;
                }

                // Provider names are matched case-insensitively; any other type hides the image
                // instead of leaving an empty slot.
                if (MyExtensions.equalsIgnoreCase("PayPal", buy.buyType))
                {
                    mainPriceBuyListItem.PayItemImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/ppal_logo.png"));
                }
                else if (MyExtensions.equalsIgnoreCase("ShareIt", buy.buyType))
                {
                    mainPriceBuyListItem.PayItemImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/shareit_logo.png"));
                }
                else if (MyExtensions.equalsIgnoreCase("Google", buy.buyType))
                {
                    mainPriceBuyListItem.PayItemImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/ggle_logo.png"));
                }
                else if (MyExtensions.equalsIgnoreCase("web", buy.buyType))
                {
                    mainPriceBuyListItem.PayItemImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/alt_internet.png"));
                }
                else
                {
                    mainPriceBuyListItem.PayItemImageView.Visibility = Visibility.Collapsed;
                }

                string priceStr = buy.getPriceStr(false, false);
                string payPlusVATStr = buy.getPlusVATStr();
                // Optional suffix text is appended directly after the formatted price with no
                // separator.
                if (!MyUtilBase.isEmpty(buy.buyPricePlusText))
                {
                    priceStr += buy.buyPricePlusText;
                }
                mainPriceBuyListItem.PayItemPriceTextView.Text = priceStr;

                mainPriceBuyListItem.MainListItem.MouseLeftButtonDown += (object s, MouseButtonEventArgs e) => 
                {
                    MyLearnSharewareDialog.startWebBuy(Price, buy, RefreshRunnable);
                    Dialog.Close();
                };

                BuyLayout.Children.Add(mainPriceBuyListItem);

                #endregion
            }


            BuyCacnelButton.Click += (object s, RoutedEventArgs e) => 
            {
                Dialog.Close();
            };

        }

        public void show()
        {
            Dialog.Show();
        }
    }
}
