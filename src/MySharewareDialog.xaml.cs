/*
 * Checks the shareware login, emails a forgotten password and runs quick module registration, all
 * as static helpers. checkLogin resolves a registration record, fills its defaults, and either
 * reopens the login dialog when the email or password is blank, or looks up the account under a
 * progress dialog and compares passwords before running the caller's continuation. forgotPassword
 * asks for confirmation, then a background worker re-reads the record, picks the stored password
 * and emails it. quickRegistration runs only as checkLogin's continuation. It registers every
 * module and reports either the newly registered modules or, when there are none, the text from
 * getUnregisteredText.
 */
using LanguageResources;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
namespace TormeNia.Main {
    /// <summary>
    /// Interaction logic for MySharewareDialog.xaml
    /// </summary>
    public partial class MySharewareDialog : UserControl {
        public MySharewareDialog() {
            InitializeComponent();
        }

        public Technewlogic.WpfDialogManagement.Contracts.ICustomContentDialog Dialog { get; set; }

        /// <summary>
        /// Passes null so that the overload below falls back to the default registration record.
        /// </summary>
        public static void checkLogin(Action afterCheckRunnable) {
            checkLogin(null, afterCheckRunnable);
        }

        public static void checkLogin(MyRegWeb regWeb0, Action afterCheckRunnable) {
            // Re-enters checkLogin with the same record and continuation, so a retry from the
            // login dialog repeats every check before the continuation can run. The try keeps a
            // failure inside the retry from leaving the dialog callback unhandled.
            Action tryAgainRunnable=delegate () {
                try {
                    checkLogin(regWeb0, afterCheckRunnable);
                } catch (Exception e) {
                    MyUtil.msgError(e);
                }
            };
            try {
                MyRegWeb regWeb;
                if (regWeb0 == null) {
                    regWeb = MyRegWeb.getDefRegWeb();
                } else {
                    regWeb = regWeb0;
                }
                // Defaults are filled into the caller's record as well as the default one, before
                // any field is tested.
                MyRegWeb.fillDef(regWeb);
                // There are three outcomes. A blank email reopens the login dialog with no
                // message. A blank password shows a required-field message and then the dialog.
                // Only complete credentials reach the server check. In the first two outcomes the
                // continuation waits until a retry passes.
                if (MyUtil.isEmpty(regWeb.email)) {
                    MyUtil.post(delegate () {
                        try {
                            MyRegCodeLoginDialog regCodeLoginDialog = new MyRegCodeLoginDialog(tryAgainRunnable);
                            regCodeLoginDialog.show();
                        } catch (Exception e) {
                            MyUtil.msgError(e);
                        }
                    });
                } else if (MyUtil.isEmpty(regWeb.password)) {
                    MyUtil.post(delegate () {
                        try {
                            MyUtil.msgError("", LanguageResources.Resources.You_must_fill_in_this_field_ + " - " + LanguageResources.Resources.Password, null);
                            MyRegCodeLoginDialog regCodeLoginDialog = new MyRegCodeLoginDialog(tryAgainRunnable);
                            regCodeLoginDialog.show();
                        } catch (Exception e) {
                            MyUtil.msgError(e);
                        }

                    });
                } else {
                    // This runs under the progress dialog. listEmail looks up the account for the
                    // entered email. Any error it reports is shown and ends the check without
                    // running the continuation.
                    Action runRunnable = delegate () {
                        try {
                            regWeb.listEmail();
                            if (regWeb.isError()) {
                                MyUtil.msgError(regWeb.getErrors());
                                return;
                            }
                            // The password is compared only when the lookup returned an account
                            // with a non-empty stored password. A null account or a blank stored
                            // password lets the check pass. For example, stored "abc" and typed
                            // "abd" give the incorrect-password message, a fresh login dialog with
                            // retry, and no continuation.
                            if (regWeb.emailObject != null && !MyUtil.isEmpty(regWeb.emailObject.password)) {
                                if (!MyExtensions.equals(regWeb.emailObject.password, regWeb.password)) {
                                    MyUtil.post(delegate () {
                                        try {
                                            MyUtil.msgError(LanguageResources.Resources.Incorrect_password);
                                            MyRegCodeLoginDialog regCodeLoginDialog = new MyRegCodeLoginDialog(tryAgainRunnable);
                                            regCodeLoginDialog.show();
                                        } catch (Exception e) {
                                            MyUtil.msgError(e);
                                        }
                                    });
                                    return;
                                }
                            }

                            // A null continuation is allowed, and the call then only validates.
                            if (afterCheckRunnable != null) {
                                afterCheckRunnable();
                            }
                        } catch (Exception e) {
                            MyUtil.msgError(e);
                        }
                    };
                    // The progress dialog is created through MyUtil.post and handed runRunnable,
                    // so the lookup and the continuation both run through it.
                    MyUtil.post(delegate () {
                        MyProgressDialog dialog = new MyProgressDialog(runRunnable);
                        dialog.showDialog();
                    });
                }
            } catch (Exception e) {
                MyUtil.msgError(e);
                return;
            }
        }

        /// <summary>
        /// okRunnable may be null. It is started only after the email has been sent without error.
        /// </summary>
        public static void forgotPassword(BackgroundWorker okRunnable) {
            try {
                MyRegWeb regWeb = MyRegWeb.getDefRegWeb();
                // With a blank email, the login dialog opens with a null retry action, so nothing
                // runs again once the user fills the field in.
                if (MyUtil.isEmpty(regWeb.email)) {
                    MyUtil.msgError("", LanguageResources.Resources.You_must_fill_in_the_email_field_, null);
                    MyRegCodeLoginDialog reCodeLoginDialog = new MyRegCodeLoginDialog(null);
                    reCodeLoginDialog.show();
                    return;
                }
                String message = LanguageResources.Resources.Forgotten_password + "\n\n" + LanguageResources.Resources.Email + ": " + regWeb.email;
                // The confirmation shows the address that will receive the password. No only
                // closes the dialog, and Yes starts the send on a new worker.
                Technewlogic.WpfDialogManagement.Contracts.IMessageDialog AlertDialog = TormeNiaMain.myDialogManager.CreateMessageDialog(message, Technewlogic.WpfDialogManagement.DialogMode.Confirmation);
                AlertDialog.YesText = LanguageResources.Resources.Send_in_email;
                AlertDialog.NoText = LanguageResources.Resources.Cancel;
                AlertDialog.Yes = delegate () {
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += (s, e) => {
                        try {
                            // The record is read again inside the worker and replaces the captured
                            // one, so the send and the later confirmation use the default record
                            // as it stands at send time.
                            regWeb = MyRegWeb.getDefRegWeb();
                            regWeb.listEmail();
                            if (regWeb.isError()) {
                                MyUtil.msgError(regWeb.getErrors());
                                return;
                            }
                            // A password stored on the server overrides the local one. Otherwise
                            // the email carries whatever password is held locally.
                            if (regWeb.emailObject != null && !MyUtil.isEmpty(regWeb.emailObject.password)) {
                                regWeb.password = regWeb.emailObject.password;
                            }
                            String text = "";
                            // The body is HTML, with br tags for line breaks and non-breaking
                            // spaces indenting the home page line.
                            text = text + LanguageResources.Resources.We_have_received_a_request_to_send_your_tormenia_hu_program_password_ + "<br>\n<br>\n";
                            text = text + LanguageResources.Resources.Your_current_password_is_ + " " + regWeb.password + "<br>\n<br>\n";
                            text = text + LanguageResources.Resources.Thank_you + "<br>\n";
                            text = text + "&nbsp;&nbsp;&nbsp;" + MyHomePageUtil.getMyWWWHomePage(true) + "<br>\n";
                            regWeb.sendEmail(LanguageResources.Resources.Forgotten_password, text);

                            // A send error ends the worker here, so no confirmation appears and
                            // okRunnable is not started.
                            if (regWeb.isError()) {
                                MyUtil.msgError(regWeb.getErrors());
                                return;
                            }
                            MyUtil.post(delegate () {
                                try {
                                    MyUtil.msgInfo("", LanguageResources.Resources.An_email_has_been_sent_to_the_following_email_address_ + regWeb.email);
                                    if (okRunnable != null) {
                                        // BackgroundWorker.RunWorkerAsync throws if that worker is
                                        // already busy. That exception is caught below and shown.
                                        okRunnable.RunWorkerAsync();
                                    }
                                } catch (Exception er) {
                                    MyUtil.msgError(er);
                                }
                            });

                        } catch (Exception er) {
                            MyUtil.msgError(er);
                        }
                    };
                    bw.RunWorkerAsync();
                };
                AlertDialog.No = delegate () {
                    AlertDialog.Close();
                };
                AlertDialog.Show();
            } catch (Exception e) {
                MyUtil.msgError(e);
                return;
            }
        }

        /// <summary>
        /// Builds the message for when registration found nothing to register. It contains a
        /// header, then every installed module that is not yet registered, one "- name" per line,
        /// then the default account email. For example, unregistered modules A and B give "- A" and
        /// "- B" on separate lines, and no unregistered modules give the None text in brackets.
        /// </summary>
        public static String getUnregisteredText() {
            String text = LanguageResources.Resources.I_could_not_find_any_product_number__by_which_you_can_register_your_unregistered_modules_;
            text += "\n\n";
            text = text + LanguageResources.Resources.Unregistered + ":\n";
            String s3 = "";
            MyVector installedRecords = MyRegUtil.getInstalledRecords();
            for (int i = 0; i < installedRecords.Count; i++) {
                MyRegRecord r = (MyRegRecord)installedRecords[i];
                if (!MyRegUtil.myReg.isRegistered(r.shareware)) {
                    String s = MyRegUtil.getSharewareName(r.shareware);
                    // A newline goes only between entries, so the list has no leading or trailing
                    // blank line.
                    if (!MyExtensions.equals("", s3)) {
                        s3 += "\n";
                    }
                    s3 = s3 + "- " + s;
                }
            }
            if (MyExtensions.equals("", s3)) {
                s3 = "(" + LanguageResources.Resources.None + ")";
            }
            text += s3;
            MyRegWeb regWeb = MyRegWeb.getDefRegWeb();
            text = text + "\n\nEmail: " + regWeb.email;
            return text;
        }


        /// <summary>
        /// refreshRunnable may be null. Depending on the outcome, it is started after the result
        /// message or from the dialog's No button.
        /// </summary>
        public static void quickRegistration(BackgroundWorker refreshRunnable) {
            checkLogin(delegate () {
                try {
                    Action runRunnable = delegate () {
                        MyRegWeb regWeb = MyRegWeb.getDefRegWeb();
                        // registerAll returns the registration results. The local records are
                        // saved straight afterwards, before any result is shown.
                        MyVector regV = regWeb.registerAll();
                        MyRegUtil.myReg.saveRecordsIfChanged();
                        MyUtil.post(delegate () {
                            try {
                                // A null result shows nothing and does not start refreshRunnable.
                                if (regV != null) {
                                    // These are modules that were registered before but now lack
                                    // enough licences. Their names become "- name" lines, which
                                    // are appended in either branch below.
                                    MyVector errorSharewareTypeV = regWeb.getModulesWithoutEnoughLicenses();
                                    String errorMessage = "";
                                    for (int i = 0; i < errorSharewareTypeV.Count; i++) {
                                        String sharewareType = (String)errorSharewareTypeV[i];
                                        String name = MyRegUtil.getSharewareName(sharewareType);
                                        if (!MyExtensions.equals("", errorMessage)) {
                                            errorMessage += "\n";
                                        }
                                        errorMessage = errorMessage + "- " + name;
                                    }
                                    // An empty result means nothing was registered. The user then
                                    // gets the unregistered summary and the choice to open the
                                    // product number list.
                                    if (regV.Count == 0) {
                                        String text = getUnregisteredText();
                                        if (errorSharewareTypeV.Count != 0) {
                                            text += "\n\n";
                                            text = text + LanguageResources.Resources.Previously_you_have_registered_the_following_modules__but_now_you_do_not_have_enough_licence_available_for_them_ + "\n";
                                            text = text + errorMessage + "\n";
                                            text = text + LanguageResources.Resources.Please_delete_those_old_registration_entries_in_the__Product_number_list__which_belong_to_any_unused_computers_or_devices_ + "\n";
                                        }
                                        Technewlogic.WpfDialogManagement.Contracts.IMessageDialog AlertDialog = TormeNiaMain.myDialogManager.CreateMessageDialog(text, Technewlogic.WpfDialogManagement.DialogMode.Confirmation);
                                        AlertDialog.YesText = LanguageResources.Resources.Product_number_list;
                                        AlertDialog.NoText = LanguageResources.Resources.Cancel;
                                        AlertDialog.Yes = delegate () {
                                            BackgroundWorker bw = new BackgroundWorker();
                                            bw.DoWork += new DoWorkEventHandler(delegate (object s, DoWorkEventArgs e) {
                                                if (refreshRunnable != null) {
                                                    refreshRunnable.RunWorkerAsync();
                                                }
                                            });
                                            // The confirmation is closed before the product number
                                            // list is opened.
                                            AlertDialog.Close();
                                            // BeginInvoke at ContextIdle puts off opening the
                                            // product number list until the dispatcher has
                                            // finished higher-priority work, including this close.
                                            // The list dialog receives bw3, whose work queues a
                                            // reload of the main panel.
                                            Application.Current.Dispatcher.BeginInvoke(new Action(delegate () {
                                                BackgroundWorker bw3 = new BackgroundWorker();
                                                bw3.DoWork += new DoWorkEventHandler((sw, aw) => {
                                                    MyUtil.post(delegate () {
                                                        try {
                                                            AppUtil.mainPageInstance.loadMainPanel();
                                                        } catch (Exception ex) {
                                                            MyUtil.msgError(ex);
                                                        }
                                                    });
                                                });
                                                MyRegCodeManageDialog mydialog = new MyRegCodeManageDialog(bw3);
                                                mydialog.show();
                                            }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);

                                        };
                                        // Cancel still starts refreshRunnable before closing, so
                                        // the caller's refresh happens even when the list is not
                                        // opened.
                                        AlertDialog.No = delegate () {
                                            try {
                                                if (refreshRunnable != null) {
                                                    refreshRunnable.RunWorkerAsync();
                                                }
                                            } catch (Exception ex) {
                                                MyUtil.msgError(ex);
                                            }
                                            AlertDialog.Close();
                                        };
                                        AlertDialog.Show();
                                    } else {
                                        String text = "";
                                        // Each result entry can hold several module types. Types
                                        // whose name comes back empty are left out of the list.
                                        for (int i = 0; i < regV.Count; i++) {
                                            MyRegWebProductNumber.SharewareTypes entry = (MyRegWebProductNumber.SharewareTypes)regV[i];
                                            for (int i2 = 0; i2 < entry.sharewareTypeV.Count; i2++) {
                                                String s1 = MyRegUtil.getSharewareName((String)entry.sharewareTypeV[i2]);
                                                if (!MyUtil.isEmpty(s1)) {
                                                    if (!MyExtensions.equals("", text)) {
                                                        text += "\n";
                                                    }
                                                    text = text + "- " + s1;
                                                }
                                            }
                                        }
                                        // The message is assembled in this order: the registered
                                        // modules, then the licence warning if any module lacks
                                        // licences, then the thank-you line.
                                        text = LanguageResources.Resources.Registered_modules + ":\n\n" + text + "\n\n";
                                        if (errorSharewareTypeV.Count != 0) {
                                            text = text + LanguageResources.Resources.Previously_you_have_registered_the_following_modules__but_now_you_do_not_have_enough_licence_available_for_them_ + "\n";
                                            text = text + errorMessage + "\n";
                                            text = text + LanguageResources.Resources.Please_delete_those_old_registration_entries_in_the__Product_number_list__which_belong_to_any_unused_computers_or_devices_ + "\n";
                                        }
                                        text = text + LanguageResources.Resources.Thank_you_for_purchasing_this_tormenia_hu_shareware_plug_in_ + "\n";
                                        MyUtil.msgInfo("", text);
                                        // The refresh is queued through MyUtil.post after the
                                        // information message.
                                        MyUtil.post(delegate () {
                                            if (refreshRunnable != null) {
                                                refreshRunnable.RunWorkerAsync();
                                            }
                                        });
                                    }


                                }
                            } catch (Exception e) {
                                MyUtil.msgError(e);
                            }
                        });
                    };
                    // The registration runs under a progress dialog that shows the please-wait
                    // text.
                    MyUtil.post(delegate () {
                        MyProgressDialog dialog = new MyProgressDialog(runRunnable);
                        dialog.showDialog(LanguageResources.Resources.Please_wait);
                    });
                } catch (Exception e) {
                    MyUtil.msgError(e);
                }
            });
        }
    }
}
