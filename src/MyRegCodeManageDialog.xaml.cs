/*
 * Lists the product numbers of the stored account, one ProductNumberListItem each, showing its
 * products, license usage and registered computers. show creates the dialog wrapper and calls
 * refreshPanels. refreshPanels fetches the list under a progress dialog, rebuilds the panels in a
 * posted action, and opens the dialog only when at least one entry exists. The activate and
 * deactivate buttons run registerProductNumber and unregisterProductNumber. These perform the web
 * call and then refresh the panels without reopening the dialog.
 */
using LanguageResources;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TormeNia.Main
{

  public partial class MyRegCodeManageDialog : UserControl
  {
    /// <summary>
    /// Created in show rather than in init, so the Cancel handler relies on show having been called
    /// first.
    /// </summary>
    public Technewlogic.WpfDialogManagement.Contracts.ICustomContentDialog Dialog { get; set; }

    /// <summary>
    /// Optional worker started when the dialog is closed with Cancel.
    /// </summary>
    BackgroundWorker okRunnable = null;

    bool successful = false;

    public MyRegCodeManageDialog()
      : base()
    {
      init();
    }
    public MyRegCodeManageDialog(BackgroundWorker okRunnable)
      : base()
    {
      this.okRunnable = okRunnable;
      init();
    }
    private void init()
    {
      this.InitializeComponent();

      // Shows the stored email; when it is empty, the label keeps its designer content.
      string username = AppUtil.sysDataDb.getProperty("USEREMAIL");
      if (!MyUtil.isEmpty(username))
      {
        EmailLabel.Content = username;
      }

      successful = true;

      CancelButton.Click += (s, e) =>
      {
        // The worker is started before the dialog closes.
        if (okRunnable != null)
        {
          okRunnable.RunWorkerAsync();
        }
        Dialog.Close();
      };

    }

    public void show()
    {
      Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(this, Technewlogic.WpfDialogManagement.DialogMode.None);
      refreshPanels(true);
    }

    /// <summary>
    /// The list is fetched inside the progress runnable, and the panels are rebuilt in a posted
    /// action. Refreshes after activate or deactivate pass false, because the dialog is already
    /// open.
    /// </summary>
    public void refreshPanels(bool showDialog)
    {
      try
      {
        Action runnable = () =>
        {
          MyRegWeb regWeb = MyRegWeb.getDefRegWeb();
          regWeb.listProductNumbers();

          MyUtil.post(() =>
          {
            try
            {

              // Clearing first makes every refresh a full rebuild instead of appending duplicate
              // items.
              RegItems.Children.Clear();

              for (int i = 0; i < regWeb.productNumberV.Count; i++)
              {
                MyRegWebProductNumber item = (MyRegWebProductNumber)regWeb.productNumberV[i];
                addPanel(item);
              }

              // With no product numbers the dialog is never shown; only the unregistered text
              // appears.
              if (RegItems.Children.Count == 0)
              {
                MyUtil.msgInfo("", MySharewareDialog.getUnregisteredText());
              }
              else
              {
                ((ProductNumberListItem)RegItems.Children[RegItems.Children.Count - 1]).ProductNumberSeparator.Visibility = Visibility.Collapsed;

                if (showDialog)
                {
                  Dialog.Show();
                }
              }

            }
            catch (Exception e)
            {
              MyUtil.msgError(e);
            }
          });
        };
        MyProgressDialog d = new MyProgressDialog(runnable);
        d.showDialog(LanguageResources.Resources.Please_wait);

      }
      catch (Exception e)
      {
        MyUtil.msgError(e);
      }
    }

    /// <summary>
    /// The progress dialog itself is created through MyUtil.post, so this can also be reached from
    /// the BackgroundWorker that addPanel's deactivate handler builds.
    /// </summary>
    public void registerProductNumber(string productnumber)
    {
      try
      {
        Action runRunnable = () =>
        {
          try
          {
            // If this call throws, the error is shown and no refresh is posted.
            MyRegWeb.getDefRegWeb().registerProductNumber(productnumber);
            MyUtil.post(() =>
            {
              try
              {
                refreshPanels(false);
              }
              catch (Exception e)
              {
                MyUtil.msgError(e);
              }
            });

          }
          catch (Exception e)
          {
            MyUtil.msgError(e);
          }
        };
        MyUtil.post(() =>
        {
          MyProgressDialog d = new MyProgressDialog(runRunnable);
          d.showDialog(LanguageResources.Resources.Please_wait);
        });
      }
      catch (Exception e)
      {
        MyUtil.msgError(e);
      }
    }

    /// <summary>
    /// Same pattern as registerProductNumber; the computer to remove is identified by its checksum
    /// and host values.
    /// </summary>
    public void unregisterProductNumber(string productnumber, string computerchecksum, string host1, string host2)
    {
      try
      {
        Action runRunnable = () =>
        {
          try
          {
            MyRegWeb.getDefRegWeb().unregisterProductNumber(productnumber, computerchecksum, host1, host2);

            MyUtil.post(() =>
            {
              try
              {
                refreshPanels(false);
              }
              catch (Exception e)
              {
                MyUtil.msgError(e);
              }
            });

          }
          catch (Exception e)
          {
            MyUtil.msgError(e);
          }
        };
        MyUtil.post(() =>
        {
          MyProgressDialog d = new MyProgressDialog(runRunnable);
          d.showDialog(LanguageResources.Resources.Please_wait);
        });
      }
      catch (Exception e)
      {
        MyUtil.msgError(e);
      }
    }

    /// <summary>
    /// Builds one list item for a product number and appends it to RegItems.
    /// </summary>
    public void addPanel(MyRegWebProductNumber productNumber)
    {
      ProductNumberListItem item = new ProductNumberListItem();
      item.computerPanel.Children.Clear();

      item.productNumberTextView.Text = LanguageResources.Resources.Product_number_ + " " + productNumber.productnumber;

      // isAllRegistered stays true only if the local registration reports every shareware type of
      // this number as registered; an empty type list also leaves it true.
      MyRegWebProductNumber.SharewareTypes sharewareTypes = MyRegWebProductNumber.getSharewareTypes(productNumber.productnumber);
      string str = "";
      bool isAllRegistered = true;
      for (int i = 0; i < sharewareTypes.sharewareTypeV.Count; i++)
      {
        string sharewareType = (string)sharewareTypes.sharewareTypeV[i];

        if (!MyRegUtil.myReg.isRegistered(sharewareType))
        {
          isAllRegistered = false;
        }

        string st = MyRegUtil.getSharewareName(sharewareType);
        // Names are joined with <br>, so types named A and B render as "A<br>B".
        if (!"".Equals(str))
        {
          str += "<br>";
        }
        str += st;
      }

      // The expiration date is appended on a separate smaller line.
      if (productNumber.expirationDate != null)
      {
        str += " <br><small>" + MyUtil.fordit("Available") + ": " + MyUtilBase.getLocalSystemDateString((Date)productNumber.expirationDate.Value) + "</small>";
      }

      MyDocument.fromHtml("<html><body>" + str + "</body></html>", item.sharewareTextView);




      // Shows the usage as used over maximum, for example "1 / 3".
      item.licenseNumberTextView.Content = LanguageResources.Resources.License + ": " + productNumber.getUsedLicenseNumber() + " / " + productNumber.getMaxLicenseNumber();

      item.activateButton.Click += (s, e) =>
      {
        try
        {
          registerProductNumber(productNumber.productnumber);
        }
        catch (Exception eee)
        {
          MyUtil.msgError(eee);
        }
      };
      item.activateButton.Content = LanguageResources.Resources.Registration__and_activation_;
      item.activateButton.IsEnabled = true;


      // When everything is registered, the button reads Registered and is disabled. Otherwise it
      // keeps the activation caption and is disabled only when no licenses remain.
      if (isAllRegistered)
      {
        item.activateButton.Content = LanguageResources.Resources.Registered;
        item.activateButton.IsEnabled = false;
      }
      else if (productNumber.getAvailableLicenseNumber() <= 0)
      {
        item.activateButton.IsEnabled = false;
      }

      for (int j = 0; j < productNumber.computerV.Count; j++)
      {
        if (j == 0)
        {
          // The computer caption is set only when at least one computer is listed.
          item.computerTextView.Content = LanguageResources.Resources.Computer_name + ": ";
        }

        ComputerListItem i2 = new ComputerListItem();
        MyRegWebProductNumberComputer computer = (MyRegWebProductNumberComputer)productNumber.computerV[j];
        i2.computerTextView1.Content = computer.computer;
        i2.deactivateButton.Click += (s, e) =>
        {
          try
          {

            // The unregister call is wrapped in a worker that is handed to MyUtil.msgYesNo
            // together with the confirmation text.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s1, ev) =>
            {
              try
              {
                unregisterProductNumber(productNumber.productnumber, computer.computerchecksum, computer.host1, computer.host2);
              }
              catch (Exception en)
              {
                MyUtil.msgError(en);
              }
            };

            // For this machine a plain delete confirmation is shown. For another machine, the text
            // asks the user to delete the entry there, and the buttons read Delete (Unreachable)
            // and Cancel.
            if (computer.isThisCoumputer())
            {
              MyUtil.msgYesNo("", LanguageResources.Resources.Are_you_sure_you_want_to_delete_this_item_, bw);
            }
            else
            {
              string str3 = LanguageResources.Resources.Please_delete_this_registration_entry_at_the_other_computer_ + "\n\n" + LanguageResources.Resources.Use_this_function_if_the_following_computer_is_unreachable_ + "\n " + computer.computer;
              MyUtil.msgYesNo("", str3, bw, null, LanguageResources.Resources.Delete + " (" + LanguageResources.Resources.Unreachable + ")", LanguageResources.Resources.Cancel);
            }

          }
          catch
          {
          }
        };

        item.computerPanel.Children.Add(i2);
      }

      // Items are appended in the order of productNumberV.
      RegItems.Children.Add(item);
    }

  }
}
