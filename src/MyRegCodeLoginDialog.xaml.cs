/*
 * Collects a name, email and password for an online registration account, prefilled from the
 * sysDataDb property store. Whenever the email changes, a lookup through MyRegWeb runs under a
 * progress dialog, and its answer decides whether the existing-password field or the new-password
 * expander is shown. Saving runs in two progress-dialog stages. checkAndSave validates and stores
 * the input, then checks the entered password against the account. It then passes its MyRegWeb
 * object through the Dispatcher to checkAndSave2, which registers the user, closes the dialog and
 * runs the optional callback. oldEmailStr, captured in init, lets checkAndSave2 detect a changed
 * address.
 */
using LanguageResources;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{

  public partial class MyRegCodeLoginDialog : UserControl
  {

    /// <summary>
    /// Created in init around this control, so show can be called right after construction; Cancel
    /// and a completed checkAndSave2 close it.
    /// </summary>
    Technewlogic.WpfDialogManagement.Contracts.ICustomContentDialog Dialog { get; set; }

    bool successful = false;

    /// <summary>
    /// Address of the last finished lookup in emailChanged; it lets repeated LostFocus events with
    /// unchanged text skip the network call.
    /// </summary>
    string lastEmail = null;
    
    /// <summary>
    /// Optional callback run after registration succeeds and the dialog closes; when null,
    /// checkAndSave2 instead lists product numbers and may show the unregistered text.
    /// </summary>
    System.Action saveRunnable = null;

    /// <summary>
    /// The callback is stored before init so it is already set when the initial email lookup
    /// starts.
    /// </summary>
    public MyRegCodeLoginDialog(System.Action bw)
      : base()
    {
      this.saveRunnable = bw;
      init();
    }
    public MyRegCodeLoginDialog()
      : base()
    {
      init();
    }
    private void init()
    {
      // Must run first, because every step below uses the named controls it creates.
      this.InitializeComponent();

      Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(this, Technewlogic.WpfDialogManagement.DialogMode.None);

      CancelButton.Click += (s, e) => { Dialog.Close(); };

      SaveButton.Click += (s, e) => { checkAndSave(); };

      string username = AppUtil.sysDataDb.getProperty("USERNAME");
      if (username != null && !username.Equals(""))
      {
        NameText.Text = username;
      }

      // The address stored at opening is kept in oldEmailStr and OLD_USEREMAIL before any edit, so
      // checkAndSave2 can later compare against the pre-edit value.
      oldEmailStr = AppUtil.sysDataDb.getProperty("USEREMAIL", "");
      AppUtil.sysDataDb.setProperty("OLD_USEREMAIL", oldEmailStr);
      if (!MyUtil.isEmpty(oldEmailStr))
      {
        EmailText.Text = oldEmailStr;
      }

      EmailText.LostFocus += (s, e) => { emailChanged(EmailText.Text); };

      // The stored password is encrypted and is decrypted before it is put in the field.
      string pw = AppUtil.sysDataDb.getProperty("USERPW");
      if (pw != null && !pw.Equals(""))
      {
        pw = MyRegWeb.getDecryptedEmailPassword(pw);
        PasswordText.Password = pw;
      }

      NewPassText1Lbl.Content = LanguageResources.Resources.New_password + " (" + LanguageResources.Resources.arbitrary + ")";
      NewPassText2Lbl.Content = LanguageResources.Resources.New_password + " (" + LanguageResources.Resources.Again + ")";

      string pw2 = AppUtil.sysDataDb.getProperty("USERPW");
      if (!MyUtil.isEmpty(pw2))
      {
        pw2 = MyRegWeb.getDecryptedEmailPassword(pw2);
        PasswordText.Password = pw2;
      }

      string s1 = LanguageResources.Resources.You_need_Internet_connection_to_register_the_product_;
      // The privacy-policy link is appended as HTML and rendered into the text block by
      // MyDocument.fromHtml.
      s1 += "<br><a href=\"" + MyHomePageUtil.getMyHomePagePrivacyPolicy() + "\">" + LanguageResources.Resources.Privacy_policy + "</a>";
      MyDocument.fromHtml(s1, YouNeedInternetText);

      // Runs the lookup for the prefilled address, so the password fields already match the known
      // account when the dialog appears; this shows a progress dialog during construction.
      emailChanged(EmailText.Text);

      successful = true;
    }

    private string oldEmailStr = null;

    /// <summary>
    /// The password field stays visible unless the lookup succeeds and finds an account whose
    /// password is empty. In that case the field is cleared and hidden, and the new-password
    /// expander is held open. Example: a lookup error leaves final_pwenabled true, so the password
    /// field stays shown.
    /// </summary>
    public void emailChanged(string email)
    {
      try
      {
        // lastEmail starts as null, so the first call always performs a lookup.
        if ((lastEmail != null) && lastEmail.Equals(email))
        {
          return;
        }

        Action runnable = () =>
        {
          // The runnable sets the application's UI culture, so the localized resource strings it
          // shows use the selected language.
          System.Threading.Thread.CurrentThread.CurrentUICulture = TormeNiaMain.cultureInfo;
          try
          {
            // Starts as true, so a failed lookup or an unknown address keeps the password field
            // usable.
            bool final_pwenabled = true;
            MyRegWeb regWeb = MyRegWeb.getDefRegWeb();
            regWeb.email = email;
            regWeb.listEmail();
            if (!regWeb.isError())
            {
              if ((regWeb.emailObject != null) && MyUtil.isEmpty(regWeb.emailObject.password))
              {
                final_pwenabled = false;
              }
            }

            // Recorded even when isError reported a failure, so the same text is not looked up
            // again until it changes.
            lastEmail = email;
            bool final_pwenabled2 = final_pwenabled;


            // The control changes are handed to MyUtil.post rather than applied directly inside
            // the runnable.
            MyUtil.post(() => {
              try
              {
                if (final_pwenabled2)
                {
                  PasswordText.IsEnabled = true;
                  PasswordText.Visibility = Visibility.Visible;
                  PasswordLabel.Visibility = Visibility.Visible;

                  OtherButton.Visibility = Visibility.Visible;
                  OtherButton.IsExpanded = false;
                  NewPassText1.Password = "";
                  NewPassText2.Password = "";
                }
                else
                {
                  // The account exists without a password, so only the new-password fields under
                  // OtherButton stay reachable.
                  PasswordText.Password = "";
                  PasswordText.IsEnabled = false;
                  PasswordText.Visibility = Visibility.Collapsed;
                  PasswordLabel.Visibility = Visibility.Collapsed;

                  OtherButton.IsExpanded = true;
                  // Re-expands the expander whenever the user collapses it, keeping the
                  // new-password fields open.
                  OtherButton.Collapsed += delegate (object s1, RoutedEventArgs e1)
                  {
                    OtherButton.IsExpanded = true;
                  };
                }

              }
              catch (Exception t)
              {
                MyUtil.msgError(t);
              }
            });
          }
          catch
          {
            // Any exception from the lookup is reported as a connectivity problem.
            MyUtil.msgError(LanguageResources.Resources.Please_check_your_internet_connection_and_try_it_again_);
          }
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
    /// Validation happens on the calling thread. The account check then runs in a progress-dialog
    /// runnable, and registration is handed on to checkAndSave2.
    /// </summary>
    public void checkAndSave()
      {
        try
        {

        string email = EmailText.Text;
        if (email == null)
        {
          email = "";
        }
        email = email.Trim();

        string pwStr = PasswordText.Password;
        if (pwStr == null)
        {
          pwStr = "";
        }
        pwStr = pwStr.Trim();

        string pw1Str = NewPassText1.Password;
        if (pw1Str == null)
        {
          pw1Str = "";
        }
        pw1Str = pw1Str.Trim();

        string pw2Str = NewPassText2.Password;
        if (pw2Str == null)
        {
          pw2Str = "";
        }
        pw2Str = pw2Str.Trim();

        string name = NameText.Text;
        if (name == null)
        {
          name = "";
        }
        name = name.Trim();

        // The values are persisted before validation, so they survive even when a check below
        // fails; EMAIL_RANDOM is cleared on every save attempt.
        AppUtil.sysDataDb.setProperty("USEREMAIL", email);
        AppUtil.sysDataDb.setProperty("USERNAME", name);
        AppUtil.sysDataDb.setProperty("USERPW", MyRegWeb.getEncryptedEmailPassword(pwStr));
        AppUtil.sysDataDb.setProperty("EMAIL_RANDOM", "");

        // A non-empty return value is the warning text to show for an invalid address.
        string warn1 = MyRegUtil.checkEmail(email, MyLanguageUtil.getCurLanguageCode());
        if (!MyUtil.isEmpty(warn1))
        {
          MyUtil.msgError("", warn1);
          return;
        }

        if (MyUtil.isEmpty(name))
        {
          MyUtil.msgError(LanguageResources.Resources.You_must_fill_in_this_field_ + " - " + LanguageResources.Resources.Name);
          return;
        }

        // Only the two new-password fields are compared; both empty passes.
        if (!pw1Str.Equals(pw2Str))
        {
          MyUtil.msgError(LanguageResources.Resources.Passwords_do_not_match__please_retype_);
          return;
        }

        string final_email = email;
        string final_pwStr = pwStr;
        string final_pw1Str = pw1Str;
        string final_pw2Str = pw2Str;
        string final_name = name;

        Action runnable = () =>
        {
          System.Threading.Thread.CurrentThread.CurrentUICulture = TormeNiaMain.cultureInfo;
          try
          {
            // A fresh MyRegWeb is built from the entered data instead of the default instance used
            // for the lookup.
            MyRegWeb regWeb = new MyRegWeb(final_email, final_pwStr, final_name);

            regWeb.listEmail();
            if (regWeb.isError())
            {
              MyUtil.msgError(regWeb.getErrors());
              return;
            }
            try
            {
              // For an existing account with a password, the entered password must match exactly.
              // For one without a password, a new password is required. When no account is found,
              // both checks are skipped.
              if (regWeb.emailObject != null)
              {
                // user exists
                if (!MyUtil.isEmpty(regWeb.emailObject.password))
                {
                  if (!regWeb.emailObject.password.Equals(final_pwStr))
                  {
                    // On a mismatch, a Yes/No dialog offers the forgotten-password flow, and the
                    // save stops.
                    IMessageDialog AlertDialog = TormeNiaMain.myDialogManager.CreateMessageDialog(LanguageResources.Resources.Incorrect_password, Technewlogic.WpfDialogManagement.DialogMode.YesNo);
                    AlertDialog.YesText = LanguageResources.Resources.Forgotten_password;
                    AlertDialog.NoText = LanguageResources.Resources.Close;

                    AlertDialog.Yes = () => {
                      try
                      {
                        MySharewareDialog.forgotPassword(null);
                      }
                      catch (Exception ex)
                      {
                        MyUtil.msgError(ex);
                      }
                    };
                    AlertDialog.No = () => { AlertDialog.Close(); };
                    AlertDialog.Show();

                    return;
                  }
                }
                else if (MyUtil.isEmpty(final_pw1Str))
                {
                  MyUtil.msgError(LanguageResources.Resources.You_must_fill_in_this_field_ + " - " + LanguageResources.Resources.New_password);
                  return;
                }

              }

              // The new-account path and the matching-password path both continue here.
              regWeb.email = final_email;
              regWeb.fullname = final_name;

              // A non-empty second new-password field replaces the current one; it already equals
              // the first. Example: current "old" with new "abc"/"abc" gives "abc".
              regWeb.password = final_pwStr;
              if (!MyUtil.isEmpty(final_pw2Str))
              {
                regWeb.password = final_pw2Str;
              }
              // Overwrites the password saved earlier with the one registration will use.
              AppUtil.sysDataDb.setProperty("USERPW", MyRegWeb.getEncryptedEmailPassword(regWeb.password));

              // Invoke blocks this runnable until checkAndSave2 has been started on the control's
              // dispatcher at ContextIdle priority.
              Dispatcher.Invoke(new Action(() => { checkAndSave2(regWeb); }), DispatcherPriority.ContextIdle);
            }
            catch (Exception e)
            {
              MyUtil.msgError(e);
            }
          }
          catch
          {
            MyUtil.msgError(LanguageResources.Resources.Please_check_your_internet_connection_and_try_it_again_);
          }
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
    /// Third stage: registers the user in its own progress-dialog runnable, then closes the dialog
    /// and runs the callback.
    /// </summary>
    public void checkAndSave2(MyRegWeb regWeb)
    {
      Action runnable = () =>
                                   {
                                     System.Threading.Thread.CurrentThread.CurrentUICulture = TormeNiaMain.cultureInfo;
                                     try
                                     {

                                       // A registration error returns before Dialog.Close, so the
                                       // user can correct the entries and save again.
                                       regWeb.registerUser("");
                                       if (regWeb.isError())
                                       {
                                         MyUtil.msgError(regWeb.getErrors());
                                         return;
                                       }


                                       // Without a callback, the product numbers are listed; zero
                                       // results show the unregistered text, and a listing error
                                       // is passed over silently.
                                       if (saveRunnable == null)
                                       {
                                         regWeb.listProductNumbers();

                                         if (!regWeb.isError())
                                         {
                                           if (regWeb.productNumberV.Count == 0)
                                           {
                                             MyUtil.msgInfo("", MySharewareDialog.getUnregisteredText());
                                           }
                                         }

                                       }

                                       try
                                       {
                                         if (!MyUtil.isEmpty(oldEmailStr))
                                         {
                                           // When the saved address differs from the one present
                                           // at opening, DEV_UP_ID is reset to "0".
                                           if (!oldEmailStr.Equals(regWeb.email))
                                           {
                                             long nulla = 0;
                                             AppUtil.sysDataDb.setProperty("DEV_UP_ID", "" + nulla ?? "");
                                           }
                                         }

                                         // The dialog closes before the callback runs.
                                         Dialog.Close();

                                         if (saveRunnable != null)
                                         {
                                           saveRunnable();
                                         }
                                       }
                                       catch (Exception e)
                                       {
                                         MyUtil.msgError(e);
                                       }
                                     }
                                     catch (Exception e)
                                     {
                                       MyUtil.msgError(e);
                                     }
                                   };
      MyProgressDialog d = new MyProgressDialog(runnable);
      d.showDialog(LanguageResources.Resources.Please_wait);

    }

    public void show()
    {
      Dialog.Show();
    }

  }
}
