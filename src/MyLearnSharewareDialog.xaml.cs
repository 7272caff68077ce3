/*
 * Shows the shareware options and purchase screens for one module and starts a web purchase for a
 * chosen price. The constructor opens either the options view (loadOptions) or the price list
 * (loadBuy). loadBuy refreshes the price XML behind a progress dialog, then runs loadBuy2 on the
 * UI thread. loadBuy2 builds one row per purchasable price, and clicking a row goes through
 * startWebBuy. Background workers and dispatcher calls move work between threads, so each dialog
 * is built after the current one closes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Technewlogic.WpfDialogManagement;
using Technewlogic.WpfDialogManagement.Contracts;
namespace TormeNia.Main
{
	/// <summary>
	/// Interaction logic for MyLearnSharewareDialog.xaml
	/// </summary>
	public partial class MyLearnSharewareDialog : UserControl
	{
		/// <summary>
		/// Kept but not read here; post-purchase reloads go through AppUtil.mainPageInstance
		/// instead.
		/// </summary>
		MainPage mainPage;
		/// <summary>
		/// Becomes true only when the chosen view loaded without throwing in the constructor.
		/// </summary>
		private bool successful;
		private string module_code;
		private string category_code;
		private string category_name;
		/// <summary>
		/// The host window for this control. The Close button and the option buttons close it
		/// through this property, so it must be set before any of them is clicked.
		/// </summary>
		public ICustomContentDialog Dialog { get; set; }

		public MyLearnSharewareDialog(string module_code, string category_code, string category_name, bool startWithPurchaseOptions, MainPage MainPage )
		{
			InitializeComponent();
			CloseBtn.Click += (s, a) => { Dialog.Close(); };
			this.module_code = module_code;
			this.category_code = category_code;
			this.category_name = category_name;
			this.mainPage = MainPage;
			if (startWithPurchaseOptions)
			{
				loadBuy();
			}
			else
			{
				loadOptions();
			}
			successful = true;
		}

		/// <summary>
		/// Wires the Purchase, Quick Registration and Login Data buttons. Each one replaces this
		/// dialog with another flow.
		/// </summary>
		private void loadOptions()
		{
			Title.Content = LanguageResources.Resources.Options;
			// This is false when the module has no word database, so the Purchase button stays
			// visible.
			bool buyWeb = false;
			MyDb db = MyDbUtil.getWordDb(this.module_code);
			if ( db != null )
			{
				buyWeb = MyRegUtil.myReg.isRegistered(db.getSharewareType());
			}
			string str = LanguageResources.Resources.To_use_pay_categories_please_register_the_module_after_purchase_;
			this.PurchaseTextView.Text = str;

			// The worker does no work of its own. It only hands loadBuy to MyUtil.post.
			PurchaseButton.Click += (s, e) => {
				BackgroundWorker startBuyRunnable = new BackgroundWorker();
				startBuyRunnable.DoWork += (sender, args) =>
				{
					MyUtil.post(() =>
					{
						this.loadBuy();
					});

				};
				startBuyRunnable.RunWorkerAsync();
			};
			// Returns to the main page and closes this dialog first. Registration is then queued
			// at ContextIdle priority, with a worker that reloads the main panel once
			// quickRegistration runs it.
			QuickRegistrationButton.Click += (s, e) => {
				try {
					MyPageSwitcher.BackToMainPage();
					Dialog.Close();
					this.Dispatcher.Invoke(new Action( () =>  { 
						BackgroundWorker runnable = new BackgroundWorker();
						runnable.DoWork += (s1, e1 ) =>
						{
							MyUtil.post(new Action(() =>
						{
							try
							{
								AppUtil.mainPageInstance.loadMainPanel();
							}
							catch (Exception ex)
							{
								MyUtil.msgError(ex);
							}
						}));
					};
					
						MySharewareDialog.quickRegistration(runnable);
					}), DispatcherPriority.ContextIdle);
					
							
					
				} catch( Exception e2 ) { MyUtil.msgError(e2); }
					
			};
			// The login dialog's callback reloads the category panel through MyUtil.post, so the
			// categories reflect the new login.
			LoginDataButton.Click += (s, e) => {
				Dialog.Close();
				this.Dispatcher.Invoke(new Action(() =>
				{
					MyRegCodeLoginDialog dlg = new MyRegCodeLoginDialog(new Action(() =>
					{
						MyUtil.post(new Action(() =>
						{
							AppUtil.mainPageInstance.loadCategoryPanel();
						}));
					})
					);
					dlg.show();
				}), DispatcherPriority.ContextIdle);
				
			};
			// When the module's shareware type is already registered, only the registration and
			// login options stay on screen.
			if (buyWeb)
			{
				PurchaseButton.Visibility = Visibility.Hidden;
			}
		}
		

/// <summary>
/// Shows a "please wait" progress dialog that runs runRunnable. The dialog is created at
/// ApplicationIdle priority, so it appears after the current UI work has finished.
/// </summary>
public void loadBuy()
{
			Action runRunnable = () => {
				try
				{
					MyDownloadSite downloadSite = MyDownloadSite.getDownloadSiteForModuleCode("");
					// The price XML is downloaded at most once a day. If the download fails, the
					// error is shown and nothing further happens, so loadBuy2 never runs.
					if (!downloadSite.isTodayFreshedPrice())
					{
						try
						{
							downloadSite.downloadPriceXML(true);
						}
						catch (Exception runEx)
						{
							MyUtil.msgError(runEx);
							return;
						}
					}
					downloadSite.loadPriceXML();
					try
					{
						// loadBuy2 repeats this lookup and reads its downloadedPriceV. That is why
						// it runs only after loadPriceXML, and on the UI thread because it creates
						// controls.
						Application.Current.Dispatcher.Invoke(new Action(() =>
						{
							this.loadBuy2();
						}));
					}
					catch (Exception handlerEx)
					{
						MyUtil.msgError(handlerEx);
					}
				}
				catch (Exception ex2)
				{
					MyUtil.msgError(ex2);
				}
			};
			this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
			{
				var dlg = new MyProgressDialog(runRunnable);
				dlg.showDialog(LanguageResources.Resources.Please_wait);
			}));
		}

		/// <summary>
		/// Prices without a valid buy are skipped entirely.
		/// </summary>
		public void loadBuy2()
		{

			MyPayDialog layoutBuy = new MyPayDialog();
			layoutBuy.PayTextView.Content = LanguageResources.Resources.Purchasing_information;
			
			layoutBuy.BuyLayout.Children.Clear();

			MyDownloadSite downloadSite = MyDownloadSite.getDownloadSiteForModuleCode("");
			for (int i = 0; i < downloadSite.downloadedPriceV.Count; i++)
			{
				MyModulePrice price = (MyModulePrice)downloadSite.downloadedPriceV[i];
				if (price.hasValidBuy())
				{
					// allreg stays true only if every shareware type of the price is registered.
					bool allreg = true;
					// When allreg is true, the loop has not broken, so this holds the expiration
					// date of the last type in the list.
					Date expirationDate = null;
					for (int j = 0; j < price.sharewareTypeV.size(); j++)
					{
						string stringType_j = (string)price.sharewareTypeV.get(j);
						expirationDate = MyRegUtil.myReg.getExpirationDate(stringType_j);
						if (!MyRegUtil.myReg.isRegistered(stringType_j))
						{
							allreg = false;
							break;
						}

					}
					MyModulePriceBuy buy_0 = price.getFirstValidBuy();
					MyLayoutBuyItem item_0 = new MyLayoutBuyItem();
					MyDocument.fromHtml(price.title, item_0.BuyTitleTextView);
					MyDocument.fromHtml(price.priceDescription, item_0.BuySubtitleTextView);
					
					string reg_str = LanguageResources.Resources.Purchase;
					if (allreg)
					{
						reg_str = MyUtil.fordit("Registered");
						if (expirationDate != null)
						{
							// Example: the label reads "Registered (Available: <date>)"; with no
							// expiration date it reads just "Registered".
							reg_str = reg_str + " " +
								"(" + MyUtil.fordit("Available") + ": " + MyUtilBase.getInstallDateString(expirationDate) + ")";
						}
					}

					item_0.BuyPriceTextView.Content = buy_0.getPriceStr(false, false) + " - " + reg_str;

					item_0.BuyPriceTextView.Click += (s, e) =>
					{
						// The click handler captures this loop's own price, so each row buys its
						// own entry.
						this.startWebBuy(price);
					};
					// cols counts the type labels already placed for this price. The first four
					// present types fill a 2x2 grid row by row. If A1 is absent and A2 and B1 are
					// present, A2 goes to row 0, column 0 and B1 goes to row 0, column 1.
					int cols = 0;
					if (!price.sharewareTypeV.Contains("A1"))
					{
						item_0.BuyA1TextView.Visibility = Visibility.Hidden;

					}
					else
					{
						int row = 0; int col = 0;
						if (cols == 0) { row = 0; col = 0; }
						if (cols == 1) { row = 0; col = 1; }
						if (cols == 2) { row = 1; col = 0; }
						if (cols == 3) { row = 1; col = 1; }
						Grid.SetRow(item_0.BuyA1TextView, row);
						Grid.SetColumn(item_0.BuyA1TextView, col);
						cols++;
					}
					if (!price.sharewareTypeV.Contains("A2"))
					{
						item_0.BuyA2TextView.Visibility = Visibility.Hidden;

					}
					else
					{
						int row = 0; int col = 0;
						if (cols == 0) { row = 0; col = 0; }
						if (cols == 1) { row = 0; col = 1; }
						if (cols == 2) { row = 1; col = 0; }
						if (cols == 3) { row = 1; col = 1; }
						Grid.SetRow(item_0.BuyA2TextView, row);
						Grid.SetColumn(item_0.BuyA2TextView, col);
						cols++;
					}
					

					if (!price.sharewareTypeV.Contains("B1"))
					{
						item_0.BuyB1TextView.Visibility = Visibility.Hidden;
					}
					else
					{
						int row = 0; int col = 0;
						if (cols == 0) { row = 0; col = 0; }
						if (cols == 1) { row = 0; col = 1; }
						if (cols == 2) { row = 1; col = 0; }
						if (cols == 3) { row = 1; col = 1; }
						Grid.SetRow(item_0.BuyB1TextView, row);
						Grid.SetColumn(item_0.BuyB1TextView, col);
						cols++;
					}
					if (!price.sharewareTypeV.Contains("B2"))
					{
						item_0.BuyB2TextView.Visibility = Visibility.Hidden;

					}
					else
					{
						int row = 0; int col = 0;
						if (cols == 0) { row = 0; col = 0; }
						if (cols == 1) { row = 0; col = 1; }
						if (cols == 2) { row = 1; col = 0; }
						if (cols == 3) { row = 1; col = 1; }
						Grid.SetRow(item_0.BuyB2TextView, row);
						Grid.SetColumn(item_0.BuyB2TextView, col);
						cols++;
					}
					layoutBuy.BuyLayout.Children.Add(item_0);
				}
			}

			// The handler reads layoutBuy.Dialog only when clicked, and the window is assigned to
			// it further down, before it is shown.
			layoutBuy.BuyCacnelButton.Click += (s, e) =>
			{
				layoutBuy.Dialog.Close();
			};
			// The options dialog is closed before the price list opens, so only one of them is on
			// screen. Dialog is null while the constructor runs loadBuy.
			if (this.Dialog != null)
			{
				this.Dialog.Close();
			}
			{
				this.Dispatcher.Invoke(new Action(() =>
				{
					ICustomContentDialog window = TormeNiaMain.myDialogManager.CreateCustomContentDialog(layoutBuy, DialogMode.None);
					layoutBuy.Dialog = window;

					window.Show();


				}), DispatcherPriority.ContextIdle);

			}

		}

		/// <summary>
		/// An already registered price only gets an info message. Several valid buys open
		/// MyPayDialog so the user can choose one; a single buy goes straight to the web purchase.
		/// </summary>
		public void startWebBuy(MyModulePrice price)
		{
			bool allreg = true;
			for (int j = 0; j < price.sharewareTypeV.size(); j++)
			{
				string stringType_j = (string)price.sharewareTypeV.get(j);
				if (!MyRegUtil.myReg.isRegistered(stringType_j))
				{
					allreg = false;
					break;
				}
			}
			if (allreg)
			{
				MyUtil.msgInfo(MyUtil.fordit("Registered") + ": " + price.title);
				return;
			}
			bool moreBuy = false;
			MyModulePriceBuy buy = price.getFirstValidBuy();
			if ( price.getValidBuys().Count > 1 )
			{
				moreBuy = true;
			}
			else
			{
				moreBuy = false;
			}

			// Stays null here, so the dialogs opened from this path get no refresh callback.
			Action refreshRunnable = null;
			if (moreBuy)
			{

				MyPayDialog dlg = new MyPayDialog(price, refreshRunnable);
				dlg.show();
			}
			else
			{
				startWebBuy(price, buy, refreshRunnable);
			}
		}

		


		/// <summary>
		/// All purchase work happens in runFunction, which checkLogin receives; this method itself
		/// only builds it. startBuyRunnable lets the billing dialog start the whole purchase over.
		/// </summary>
		public static void startWebBuy( MyModulePrice price, MyModulePriceBuy buy, Action refreshRunnable )
		{
			try
			{
				MyRegWeb regWeb = MyRegWeb.getDefRegWeb();
				BackgroundWorker startBuyRunnable = new BackgroundWorker();
				startBuyRunnable.DoWork += (s, a) =>
				{
					try
					{
						startWebBuy(price, buy, refreshRunnable);
					}
					catch (Exception e)
					{
						MyUtil.msgError(e);
					}
				};
				Action runFunction = () =>
				{
					try
					{
						// Only PayPal purchases need a billing address. Address line, city,
						// country code and zip must all be filled in before the browser is opened.
						if ("PayPal".equalsIgnoreCase(buy.buyType))
						{
							try
							{
								if (regWeb.emailObject == null || 
										MyUtilBase.isEmpty(regWeb.emailObject.address_1) || 
										MyUtilBase.isEmpty(regWeb.emailObject.city) || 
										MyUtilBase.isEmpty(regWeb.emailObject.countrycode) ||
										MyUtilBase.isEmpty(regWeb.emailObject.zip))
								{
												// The billing dialog gets startBuyRunnable, a worker
												// that calls this same method again, so the billing
												// check runs once more with the new details. It is
												// created on the UI thread, as runFunction runs in
												// checkLogin's worker.
												MyUtil.post( () => {
													try {
														MyRegCodeBillingDialog billingDlg = new MyRegCodeBillingDialog(regWeb, startBuyRunnable);
														if (billingDlg.successful) { billingDlg.show(); }
													} catch( Exception e ) { MyUtil.msgError(e); }
												});
										return;
								}
							}
							catch (InvalidOperationException)
							{
								MyUtilBase.msgError(MyUtil.fordit("Please check your internet connection and try it again."));
								return;
							}
							catch (Exception e1)
							{
								MyUtil.msgError(e1);
								return;
							}

						}
						// Substitution order: [EMAIL] goes in raw and [FULLNAME] URL-encoded, then
						// "&amp;" becomes "&". So a link stored as "a?e=[EMAIL]&amp;n=[FULLNAME]"
						// for a user named "Ann B" opens "a?e=<email>&n=Ann+B" or "Ann%20B", as
						// getURLEncoded gives.
						MyUtil.callInternetBrowser(MyUtilBase.replaceAll(MyUtilBase.replaceAll( MyUtilBase.replaceAll( buy.buy, "[EMAIL]", regWeb.email ), "[FULLNAME]", MyUtilBase.getURLEncoded(regWeb.fullname) ), "&amp;", "&" ));
						// After a PayPal link opens, a follow-up dialog is posted with the same
						// price and refresh callback.
						if ("PayPal".equalsIgnoreCase(buy.buyType))
						{
							MyUtil.post( () => {
								try {
									MyPayDownloadRegisteredDialog dlg_1 = new MyPayDownloadRegisteredDialog( price, refreshRunnable);
									dlg_1.show();
								} catch( Exception e ) { MyUtil.msgError(e); }
							});
						}
					}
					catch (Exception e)
					{
						MyUtil.msgError(e);
					}
				};
				MySharewareDialog.checkLogin(regWeb, runFunction);
			}
			catch (Exception ex)
			{
				MyUtil.msgError(ex);
			}
		}
	}
}
