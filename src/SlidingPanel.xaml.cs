/*
 * Builds a sliding side menu whose buttons each pick one action and toggle the panel, plus a
 * background update checker. A button click stores its choice in currentPanelFunc and calls
 * showHidePanel. showHidePanel flips the expanded flag, shows or hides the background panel and
 * starts the matching storyboard. DoubleAnimation_Completed_Back later runs the stored action and
 * resets the choice to MAIN, so each action waits for that handler rather than running inside the
 * click. MyUpdateChecker fetches an XML description on a BackgroundWorker, compares version
 * strings part by part and shows an update dialog when the remote version is higher.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using Technewlogic.WpfDialogManagement;
namespace TormeNia.Main
{
    /// <summary>
    /// Interaction logic for SlidingPanel.xaml
    /// </summary>
	public partial class SlidingPanel : UserControl
	{
		/// <summary>
		/// True while the panel is shown. Only showHidePanel flips it, so it is false at
		/// construction.
		/// </summary>
		public bool expanded;

		/// <summary>
		/// Holds the panel last passed to showHidePanel. The button handlers pass it back in, so
		/// showHidePanel must be called with a real panel before the menu buttons can toggle
		/// anything.
		/// </summary>
		StackPanel BackgroundPanel { get; set; }

		/// <summary>
		/// MAIN means no action is pending. The other values each select one method in
		/// DoubleAnimation_Completed_Back.
		/// </summary>
		public enum PanelFunctions { REGISTRATION, ABOUT, BLOG, LANGUAGE, LEARNCHECK, SEARCH, SYNC, WEBSITE, EXIT, MAIN };

		PanelFunctions currentPanelFunc = PanelFunctions.MAIN;

		public SlidingPanel()
		{
			InitializeComponent();

			//move panel to expand animation
			sidePanel.BeginStoryboard((Storyboard) this.Resources["expandStoryBoard"]);

			//move panel to collapse animation
			sidePanel.BeginStoryboard((Storyboard) this.Resources["collapseStoryBoard"]);

			Title.Content = AppUtil.getProgramNameStr() + " v" + MyRegUtil.getProgramVersion()+"w7";

			Accessories.Content = LanguageResources.Resources.Tools;

			LearnCheckBtn.Content = LanguageResources.Resources.Learn + "/" + LanguageResources.Resources.Check;

			SearchBtn.Content = LanguageResources.Resources.Search;

			LangBtnLabel.Content = LanguageResources.Resources.Interface_language;

			RegBtnLabel.Content = LanguageResources.Resources.Registration__and_activation_;

			AboutBtnLabel.Content = LanguageResources.Resources.About;

			SyncBtnLabel.Content = LanguageResources.Resources.Synchronization;

			BlogBtnLabel.Content = LanguageResources.Resources.Blog + ", "
				+ LanguageResources.Resources.News;

			WebsiteBtnLabel.Content = LanguageResources.Resources.Website;

			ExitBtnLabel.Content = LanguageResources.Resources.Exit;

			SpecOperation.Content = LanguageResources.Resources.Special_operations;

			AddOwnListBtnLabel.Content = LanguageResources.Resources.
			    Add_to_your_own_word_list;

			// Hides the separators, the special-operations label and the add-to-list button, but
			// keeps the sync button enabled and the badge visible.
			ExitBtnSeparator.Visibility = Visibility.Hidden;

			SpecOperation.Visibility = Visibility.Hidden;

			SpecOperationSeparator.Visibility = Visibility.Hidden;

			AddOwnListBtn.Visibility = Visibility.Hidden;

			SyncBtn.IsEnabled = true;

			BadgeControl.Visibility = Visibility.Visible;

			initClickEvents();
		}


		void initClickEvents()
		{
			// Each handler only records its action and toggles the panel. The action itself runs
			// once DoubleAnimation_Completed_Back reads currentPanelFunc.
			LearnCheckBtn.Click += (s, e) =>
			{
				currentPanelFunc =  PanelFunctions.LEARNCHECK;
				showHidePanel(BackgroundPanel);
			};

			LangBtn.Click += (s, e) =>
			{
				currentPanelFunc =  PanelFunctions.LANGUAGE;
				showHidePanel(BackgroundPanel);
			};

			RegBtn.Click += (s, e) =>
			{
				currentPanelFunc =  PanelFunctions.REGISTRATION;
				showHidePanel(BackgroundPanel);
			};

			AboutBtn.Click += (s, e) =>
			{
				currentPanelFunc =  PanelFunctions.ABOUT;
				showHidePanel(BackgroundPanel);
			};

			SyncBtn.Click += (s, e) =>
			{
				currentPanelFunc =  PanelFunctions.SYNC;
				showHidePanel(BackgroundPanel);
			};

			BlogBtn.Click += (s, e) =>
			{
				currentPanelFunc =  PanelFunctions.BLOG;
				showHidePanel(BackgroundPanel);
			};

			WebsiteBtn.Click += (s, e) =>
			{
				currentPanelFunc =  PanelFunctions.WEBSITE;
				showHidePanel(BackgroundPanel);
			};

			ExitBtn.Click += (s, e) =>
			{
				currentPanelFunc =  PanelFunctions.EXIT;
				showHidePanel(BackgroundPanel);
			};

			SearchBtn.Click += (s, e) =>
			{
				currentPanelFunc =  PanelFunctions.SEARCH;
				showHidePanel(BackgroundPanel);
			};
		}

		void CommandBinding_Close_Executed(object sender,
			System.Windows.Input.ExecutedRoutedEventArgs e)
		{
		}


		private void CommandBinding_Open_CanExecute(object sender,
			System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			// The Open command can always execute.
			e.CanExecute = true;
		}

		private void CommandBinding_Open_Executed(object sender,
			System.Windows.Input.ExecutedRoutedEventArgs e)
		{
		}

		/// <summary>
		/// Toggles on the current value of expanded. For example, the first call (expanded false)
		/// makes the panel visible, starts the expand storyboard and leaves expanded true. The next
		/// call hides it and collapses.
		/// </summary>
		public void showHidePanel(StackPanel backgroundPanel)
		{
			// The panel is stored before toggling so that later button clicks reuse the same
			// panel.
			BackgroundPanel = backgroundPanel;

			if (!expanded)
			{
				backgroundPanel.Visibility = Visibility.Visible;
				sidePanel.BeginStoryboard((Storyboard) this.Resources["expandStoryBoard"]);
			}
			else
			{
				backgroundPanel.Visibility = Visibility.Hidden;
				sidePanel.BeginStoryboard((Storyboard) this.Resources["collapseStoryBoard"]);
			}

			expanded = !expanded;
		}

		void DoubleAnimation_Completed_Out(object sender, EventArgs e)
		{
			// Stays 0 if reading the count throws. In that case only the error message appears and
			// the badge is left as it was.
			int syncUploadCount = 0;

			try
			{
				syncUploadCount = MySyncDisplayThread.getSyncUploadCount();
			}
			catch (Exception exception)
			{
				MyUtil.msgError(exception);
			}

			// Only a positive count changes the badge. With a count of 3 it becomes visible and
			// shows 3, and with 0 it keeps its current state.
			if (syncUploadCount > 0)
			{
				this.BadgeControl.Visibility = Visibility.Visible;
				this.BadgeControl.BadgeText.Content = syncUploadCount;
			}
		}

		void DoubleAnimation_Completed_Back(object sender, EventArgs e)
		{
			// Clears the badge first, then runs whatever action the last button recorded.
			this.BadgeControl.Visibility = Visibility.Hidden;

			this.BadgeControl.BadgeText.Content = 0;

			switch (currentPanelFunc)
			{
				case PanelFunctions.ABOUT:
					about();
					break;

				case PanelFunctions.BLOG:
					blog();
					break;

				case PanelFunctions.SYNC:
					sync();
					break;

				case PanelFunctions.WEBSITE:
					website();
					break;

				case PanelFunctions.EXIT:
					exit();
					break;

				case PanelFunctions.LANGUAGE:
					chgLang();
					break;

				case PanelFunctions.LEARNCHECK:
					learncheck();
					break;

				case PanelFunctions.REGISTRATION:
					doReg();
					break;

				case PanelFunctions.SEARCH:
					search();
					break;

				case PanelFunctions.MAIN:
					break;
			}

			// Reset after the switch so that an animation finishing without a new click runs
			// nothing.
			currentPanelFunc = PanelFunctions.MAIN;
		}

		void sync()
		{
			AppUtil.mainPageInstance.syncChooser();
		}

		void blog()
		{
			soonDialog();
		}

		void search()
		{
			AppUtil.bibleDiscovery.loadSearchPanel();
		}

		void learncheck()
		{
			MyPageSwitcher.BackToLearnCheckPage();
		}

		void soonDialog()
		{
			// A message dialog with only an Ok button, which just closes it.
			var Dialog = TormeNiaMain.myDialogManager.CreateMessageDialog(LanguageResources.Resources.Will_be_implemented_soon, DialogMode.Ok);

			Dialog.Ok = () =>
			{
				Dialog.Close();
			};

			Dialog.Show();
		}

		void about()
		{
			// Reads the license text inside the action given to the progress dialog. The about
			// dialog is built through this control's Dispatcher so it is created on the UI thread.
			MyProgressDialog d = new MyProgressDialog(() =>
			{
				try
				{
					string text = UserControlHelper.GetLicenseText();

					this.Dispatcher.Invoke(new Action(() =>
					{
						var dialog = new MyAboutDialog();

						dialog.showDialog(text);
					}), DispatcherPriority.ContextIdle);
				}
				catch (Exception exe)
				{
					// Any failure reading the text or showing the dialog is both shown to the user
					// and written to the error log.
					MyUtil.msgError(exe);
					MyUtil.errorLog(exe);
				}
			});

			d.showDialog(LanguageResources.Resources.Please_wait);
		}

		void website()
		{
			MyUtil.callInternetBrowser(MyHomePageUtil.getMyHomePage(true));
		}

		void exit()
		{
			// These two calls run before the question is asked, so they happen even when the user
			// answers No.
			AppUtil.decreaseRegDays();

			MyRegUtil.myReg.saveRecordsIfChanged();

			var Dialog = TormeNiaMain.myDialogManager.CreateMessageDialog(LanguageResources.Resources.
				Are_you_sure_that_you_want_to_exit_, LanguageResources.Resources.Exit, DialogMode.YesNo);
			Dialog.YesText = LanguageResources.Resources.Yes;
			Dialog.NoText = LanguageResources.Resources.No;

			Dialog.Yes = () =>
			{
				Application.Current.Shutdown();
			};

			Dialog.No = () =>
			{
				Dialog.Close();
			};

			Dialog.Show();
		}

		void chgLang()
		{
			var general = new MyGeneralChooserPanel();

			var LangChooserDialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(general, DialogMode.None);
			general.Dialog = LangChooserDialog;
			general.TitleLbl.Text = LanguageResources.Resources.Interface_language;
			general.ButtonPanel.Children.Clear();

			// This vector is never filled or read.
			MyVector langCodeVector = new MyVector();

			// The first button is index 0 and uses the system default language. The second is
			// index 1, and its label is chosen by the same version flags that ChangeLanguage
			// checks, so the two chains must be kept in step.
			Button buttonItemLangSys = new Button();
			buttonItemLangSys.Style = (Style) this.FindResource("LearnButton");
			buttonItemLangSys.Content = MyLanguageUtil.getDefLanguageName();

			buttonItemLangSys.Click += (s1, e1) =>
			{
				LangChooserDialog.Close();

				// The dialog is closed first. The language change then runs at ContextIdle
				// priority, after higher-priority dispatcher work that is already queued.
				this.Dispatcher.Invoke(new Action(() =>
				{
					ChangeLanguage(0);
				}), DispatcherPriority.ContextIdle);
			};

			Button buttonItemLang = new Button();
			buttonItemLang.Style = (Style) this.FindResource("LearnButton");

			if (AppConstants.isENRU_VERSION)
			{
				buttonItemLang.Content = LanguageResources.Resources.
				English__English_;
			}
			else if (AppConstants.isENDE_VERSION)
			{
				buttonItemLang.Content = LanguageResources.Resources.
				English__English_;
			}
			else if (AppConstants.isENSK_VERSION)
			{
				buttonItemLang.Content = LanguageResources.Resources.
				English__English_;
			}
			else if (AppConstants.isDEHU_VERSION)
			{
				buttonItemLang.Content = LanguageResources.Resources.German__German_;
			}
			else
			{
				buttonItemLang.Content = LanguageResources.Resources.
				English__English_;
			}

			buttonItemLang.Click += (s1, e1) =>
			{
				LangChooserDialog.Close();

				this.Dispatcher.Invoke(new Action(() =>
				{
					ChangeLanguage(1);
				}), DispatcherPriority.ContextIdle);
			};

			general.ButtonPanel.Children.Add(buttonItemLangSys);
			general.ButtonPanel.Children.Add(buttonItemLang);
			LangChooserDialog.Show();
		}

		/// <summary>
		/// Maps the button index to a language code. Index 0 keeps the default, and index 1 gives
		/// "de" only under the DEHU flag and "en" otherwise. Any other index also falls back to the
		/// default set on the first line.
		/// </summary>
		void ChangeLanguage(int item)
		{
			try
			{
				string outLang = MyLanguageUtil.getDefLanguage();

				if (item == 0)
				{
					outLang = MyLanguageUtil.getDefLanguage();
				}
				else if (item == 1)
				{
					if (AppConstants.isENRU_VERSION)
					{
						outLang = "en";
					}
					else if (AppConstants.isENDE_VERSION)
					{
						outLang = "en";
					}
					else if (AppConstants.isENSK_VERSION)
					{
						outLang = "en";
					}
					else if (AppConstants.isDEHU_VERSION)
					{
						outLang = "de";
					}
					else
					{
						outLang = "en";
					}
				}

				// Only the stored setting changes, and the running interface keeps its language.
				// That is why the dialog asks to restart, and Yes shuts the application down.
				AppUtil.sysDataDb.setProperty("LANGUAGE",
					outLang);

				string msg = LanguageResources.Resources.Please_restart_the_program_for_the_changes_to_take_effect_ + "\n\n"
					+ LanguageResources.Resources.Are_you_sure_that_you_want_to_exit_;

				var QDialog = TormeNiaMain.myDialogManager.CreateMessageDialog(msg, DialogMode.YesNo);
				QDialog.YesText = LanguageResources.Resources.Yes;
				QDialog.NoText = LanguageResources.Resources.No;

				QDialog.Yes = () =>
				{
					Application.Current.Shutdown();
				};
				QDialog.No = () =>
				{
					QDialog.Close();
				};
				QDialog.Show();
			}
			catch (Exception e)
			{
				// Failures are only reported, and the method returns without asking to restart.
				MyUtil.msgError(e);
			}
		}

		/// <summary>
		/// Offers four registration operations in one chooser dialog. Each button closes the
		/// chooser before starting its own step.
		/// </summary>
		void doReg()
		{
			var general = new MyGeneralChooserPanel();

			var RegChooserDialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(general, DialogMode.None);
			general.Dialog = RegChooserDialog;
			general.TitleLbl.Text = LanguageResources.Resources.Please_select_an_operation;
			general.ButtonPanel.Children.Clear();

			Button buttonItemRegAfterPurchase = new Button();
			buttonItemRegAfterPurchase.Style = (Style) this.FindResource("LearnButton");
			buttonItemRegAfterPurchase.Content = LanguageResources.Resources.
			Registration_after_purchase;
			buttonItemRegAfterPurchase.Click += (s1, e1) =>
			{
				RegChooserDialog.Close();
				this.Dispatcher.Invoke(new Action(() =>
				{
					MyPageSwitcher.BackToMainPage();
					// This worker is only built here and is handed to the registration dialog. Its
					// DoWork posts a reload of the main panel through MyUtil.post, catching errors
					// so that a failed reload shows a message instead of escaping.
					BackgroundWorker BK = new BackgroundWorker();
					BK.DoWork += (sw, aw) =>
					{
						MyUtil.post(new Action(() =>
						{
							try
							{
								AppUtil.mainPageInstance.loadMainPanel();
							}
							catch (Exception exc)
							{
								MyUtil.msgError(exc);
							}
						}));
					};
					MySharewareDialog.quickRegistration(BK);
				}), DispatcherPriority.ContextIdle);
			};
			Button buttonItemRegCode = new Button();
			buttonItemRegCode.Style = (Style) this.FindResource("LearnButton");
			buttonItemRegCode.Content = LanguageResources.Resources.Login_data;
			buttonItemRegCode.Click += (s1, e1) =>
			{
				RegChooserDialog.Close();
				this.Dispatcher.Invoke(new Action(() =>
				{
					MyPageSwitcher.BackToMainPage();
					// The callback given to the login dialog is empty, so nothing reloads after
					// login from here.
					MyRegCodeLoginDialog d = new MyRegCodeLoginDialog(() =>
					{
					});
					d.show();
				}), DispatcherPriority.ContextIdle);
			};
			Button buttonItemRegCodeInfo = new Button();
			buttonItemRegCodeInfo.Style = (Style) this.FindResource("LearnButton");
			buttonItemRegCodeInfo.Content = LanguageResources.Resources.Product_number_list;
			buttonItemRegCodeInfo.Click += (s1, e1) =>
			{
				RegChooserDialog.Close();
				this.Dispatcher.Invoke(new Action(() =>
				{
					MyPageSwitcher.BackToMainPage();
					// Built the same way as the first button's worker, so the main panel is
					// reloaded whenever the manage dialog runs it.
					BackgroundWorker BK = new BackgroundWorker();
					BK.DoWork += (sw, aw) =>
					{
						MyUtil.post(new Action(() =>
						{
							try
							{
								AppUtil.mainPageInstance.loadMainPanel();
							}
							catch (Exception exc)
							{
								MyUtil.msgError(exc);
							}
						}));
					};
					MyRegCodeManageDialog d = new MyRegCodeManageDialog(BK);
					d.show();
				}), DispatcherPriority.ContextIdle);
			};
			Button buttonItemPurchase = new Button();
			buttonItemPurchase.Style = (Style) this.FindResource("LearnButton");
			buttonItemPurchase.Content = LanguageResources.Resources.
			Purchase__information;
			buttonItemPurchase.Click += (s1, e1) =>
			{
				RegChooserDialog.Close();

				BackgroundWorker backgroundWorker = new BackgroundWorker();

				// The worker does no work of its own. DoWork immediately marshals back to the UI
				// thread to construct the shareware dialog for the current module.
				backgroundWorker.DoWork += (object sender, DoWorkEventArgs args) =>
				{
					this.Dispatcher.Invoke(new Action(() =>
					{
						string key1 = "";
						string key2 = "";
						new MyLearnSharewareDialog(AppUtil.mainPageInstance.curModuleCode, key1, key2, true,
							AppUtil.mainPageInstance);
					}), DispatcherPriority.ContextIdle);
				};
				backgroundWorker.RunWorkerAsync();
			};
			general.ButtonPanel.Children.Add(buttonItemRegAfterPurchase);
			general.ButtonPanel.Children.Add(buttonItemRegCode);
			general.ButtonPanel.Children.Add(buttonItemRegCodeInfo);
			general.ButtonPanel.Children.Add(buttonItemPurchase);
			RegChooserDialog.Show();
		}

		void DoubleAnimation_Completed_1(object sender, EventArgs e)
		{
		}
	}

	public class MyUpdateChecker
	{
		string Info
		{ get; set; }

		string UpdateUrl
		{ get; set; }

		string NewVersion
		{ get; set; }

		bool HasNewVersion
		{ get; set; }

		/// <summary>
		/// Splits both strings on dots and compares them part by part, padding the shorter one with
		/// "0". Parts that both parse as ints are compared as numbers, and the rest as strings. For
		/// example, "1.10" against "1.9" gives 10 versus 9, a positive result, and "1.2" against
		/// "1.2.0" pads to 0 versus 0 and returns 0.
		/// </summary>
		private static int CompareVersions(string a, string b)
		{
			string[] pa = a.Split('.');
			string[] pb = b.Split('.');
			for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
			{
				string sa = i < pa.Length ? pa[i] : "0";
				string sb = i < pb.Length ? pb[i] : "0";
				int na, nb;
				int c = (int.TryParse(sa, out na) && int.TryParse(sb, out nb)) ? na.CompareTo(nb) : sa.CompareTo(sb);
				// The first differing part decides the result, and later parts are ignored.
				if (c != 0)
					return c;
			}
			return 0;
		}

		public void CheckUpdate(string url, string currentVersion)
		{
			var worker = new BackgroundWorker();

			// The web request and XML parsing run on the worker thread. The results are kept in
			// the properties for the completion handler.
			worker.DoWork += (s, e) =>
			{
				try
				{
					var r = System.Net.WebRequest.Create(url);
					r.Method = "GET";
					string response;

					using (var resp = new System.IO.StreamReader(r.GetResponse().GetResponseStream()))
					{
						response = resp.ReadToEnd();
					}

					var rxml = new System.Xml.XmlDocument();
					rxml.LoadXml(response);
					// SelectNodes(...)[0] throws when a node is missing, and the catch below then
					// reports no new version.
					Info = rxml.SelectNodes("/app/description")[0].InnerText;
					UpdateUrl = rxml.SelectNodes("/app/update-url")[0].InnerText;
					NewVersion = rxml.SelectNodes("/app")[0].Attributes["version"].Value;
					// The versions are compared part by part, numeric parts as numbers.
					HasNewVersion = CompareVersions(currentVersion, NewVersion) < 0;
				}
				catch
				{
					// Any failure, whether network, XML or a missing node or attribute, counts as
					// no update. Properties set before the failure keep their values.
					HasNewVersion = false;
				}
			};

			worker.RunWorkerCompleted += (s, e) =>
			{
				// The dialog is shown through MyUtil.post, and only when the worker set
				// HasNewVersion.
				MyUtil.post(new Action(() => {
					if (HasNewVersion)
					{
						MyUpdateDialog d = new MyUpdateDialog(Info, UpdateUrl, currentVersion, NewVersion);

						d.Show();
					}
				}));
			};

			worker.RunWorkerAsync();
		}
	}
}
