/*
 * Collects billing details for a web registration. The constructor localizes the labels and shows
 * the registrant's name and email read-only. It pre-fills the editable fields from the
 * registration's email object, falling back to MyUtil.getCountry() for the country code. Saving
 * validates the required fields, writes all values back onto that same object, then calls
 * registerBilling inside a progress dialog. Only when no error is reported is the dialog closed
 * and the supplied worker started, so callers chain their next step through that worker.
 */
using System;
using System.Windows;
using MahApps.Metro;
using LanguageResources;
using System.Windows.Threading;
using System.Windows.Controls;
using Technewlogic.WpfDialogManagement.Contracts;
using TormeNia.Main;
using System.ComponentModel;

namespace TormeNia.Main
{
    /// <summary>
    /// Interaction logic for MyRegCodeBillingDialog.xaml
    /// </summary>
    public partial class MyRegCodeBillingDialog : UserControl
    {
        /// <summary>
        /// Set to true at the end of the two-argument constructor; nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool successful;

        /// <summary>
        /// Designer-only constructor: it leaves RegWeb, SaveRunnable and Dialog unset.
        /// </summary>
        public MyRegCodeBillingDialog()
        {
            InitializeComponent();
        }

        #region init

        MyRegWeb RegWeb 
        {
            get;
            set;            
        }
        BackgroundWorker SaveRunnable
        {
            get;
            set;
        }
        ICustomContentDialog Dialog
        {
            get;
            set;
        }

        /// <summary>
        /// regWeb is both the source of the pre-filled values and the object that checkAndSave
        /// updates and submits; saveRunnable may be null.
        /// </summary>
        public MyRegCodeBillingDialog(MyRegWeb regWeb, BackgroundWorker saveRunnable)
        {
            InitializeComponent();

            Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(this, Technewlogic.WpfDialogManagement.DialogMode.None);

            RegWeb = regWeb;
            SaveRunnable = saveRunnable;


            setTitle();

            NameLabel.Content = MyUtil.fordit("Name") + ":";
            Name2Label.Content = regWeb.fullname;
            EmailLabel.Content = MyUtil.fordit("Email") + ":";
            Email2Label.Content = regWeb.email;
            CountryCodeLabel.Content = MyUtil.fordit("Country code") + " (US, BR, PT, ...):";
            AddressLabel.Content = MyUtil.fordit("Street") + ":";
            CityLabel.Content = MyUtil.fordit("City") + ":";
            ZipLabel.Content = MyUtil.fordit("Postal code") + ":";
            CompanyNameLabel.Content = MyUtil.fordit("Company name") + " (" + MyUtil.fordit("Optional") + "):";
            CompanyTaxNumberLabel.Content = MyUtil.fordit("Tax number of company") + " (" + MyUtil.fordit("Optional") + "):";

            SaveButton.Click += (object s, RoutedEventArgs e) => 
            {
                checkAndSave();
            };
            CancelButton.Click += (object s, RoutedEventArgs e) => 
            {
                Dialog.Close();
            };


            // The country code comes from the stored object when it has one, otherwise from
            // MyUtil.getCountry(). The other fields are filled only when the object exists, and
            // otherwise keep their XAML defaults.
            if (regWeb.emailObject == null || MyUtilBase.isEmpty(regWeb.emailObject.countrycode))
            {
                CountryCodeText.Text = MyUtil.getCountry();
            }
            else
            {
                CountryCodeText.Text = regWeb.emailObject.countrycode.toUpperCase();
            }

            if (regWeb.emailObject != null)
            {
                AddressText.Text = regWeb.emailObject.address_1;
            }
            if (regWeb.emailObject != null)
            {
                CityText.Text = regWeb.emailObject.city;
            }
            if (regWeb.emailObject != null)
            {
                ZipText.Text = regWeb.emailObject.zip;
            }
            if (regWeb.emailObject != null)
            {
                CompanyNameText.Text = regWeb.emailObject.company;
            }
            if (regWeb.emailObject != null)
            {
                CompanyTaxNumberText.Text = regWeb.emailObject.taxnumber;
            }

            successful = true;
        }

        public void setTitle()
        {
            Title.Content = MyUtil.fordit("Billing data");
        }

        #endregion

        /// <summary>
        /// Required fields are checked in screen order: country code, street, city, postal code.
        /// The first empty one shows an error, gets focus and stops the save, so at most one
        /// message appears per click.
        /// </summary>
        public void checkAndSave()
        {
            try
            {
                #region check

                // Null becomes an empty string and whitespace is trimmed, so "  US " is stored as
                // "US" and a field of only spaces is checked as an empty string.
                string countryCode = CountryCodeText.Text;
                if (countryCode == null) countryCode = "";
                countryCode = countryCode.Trim();
                if (MyUtilBase.isEmpty(countryCode))
                {
                    MyUtilBase.msgError(MyUtil.fordit("You must fill in this field."));
                    CountryCodeText.Focus();
                    return;
                }
                string address = AddressText.Text;
                if (address == null) address = "";
                address = address.Trim();
                if (MyUtilBase.isEmpty(address))
                {
                    MyUtilBase.msgError(MyUtil.fordit("You must fill in this field."));
                    AddressText.Focus();
                    return;
                }
                string city = CityText.Text;
                if (city == null) city = "";
                city = city.Trim();
                if (MyUtilBase.isEmpty(city))
                {
                    MyUtilBase.msgError(MyUtil.fordit("You must fill in this field."));
                    CityText.Focus();
                    return;
                }
                string zip = ZipText.Text;
                if (zip == null) zip = "";
                zip = zip.Trim();
                if (MyUtilBase.isEmpty(zip))
                {
                    MyUtilBase.msgError(MyUtil.fordit("You must fill in this field."));
                    ZipText.Focus();
                    return;
                }
                // Company name and tax number are optional: they get the same null and trim
                // handling but no check, so they may be saved empty.
                string company = CompanyNameText.Text;
                if (company == null) company = "";
                company = company.Trim();

                string companyTaxNumber = CompanyTaxNumberText.Text;
                if (companyTaxNumber == null) companyTaxNumber = "";
                companyTaxNumber = companyTaxNumber.Trim();

                #endregion


                // The values are written onto the registration object before the request is sent,
                // so they stay there even when an error is reported.
                if (RegWeb.emailObject == null)
                {
                    RegWeb.emailObject = new MyRegWebEmail();
                }
                RegWeb.emailObject.countrycode = countryCode;
                RegWeb.emailObject.address_1 = address;
                RegWeb.emailObject.city = city;
                RegWeb.emailObject.zip = zip;
                RegWeb.emailObject.company = company;
                RegWeb.emailObject.taxnumber = companyTaxNumber;


                // The action given to MyProgressDialog calls registerBilling and reports its own
                // outcome through messages rather than returning a value.
                var progressDialog = new MyProgressDialog(() =>
                {
                    try
                    {
                        RegWeb.registerBilling();
                        // On a reported error the messages are shown and the action returns,
                        // leaving the billing dialog open for correction.
                        if (RegWeb.isError())
                        {
                            MyUtilBase.msgError(RegWeb.getErrors());
                            return;
                        }

                        // Closing the dialog and starting the worker are handed to MyUtil.post,
                        // and the worker starts only after a submission with no reported error.
                        MyUtil.post(() =>
                        {
                            try
                            {
                                Dialog.Close();
                                if (SaveRunnable != null)
                                {
                                    SaveRunnable.RunWorkerAsync();
                                }
                            }
                            catch (Exception exc)
                            {
                                MyUtil.msgError(exc);
                            }
                        });
                    }
                    catch (InvalidOperationException)
                    {
                        // An InvalidOperationException here is shown as a connection message; any
                        // other exception goes to the generic error display.
                        MyUtilBase.msgError(MyUtil.fordit("Please check your internet connection and try it again."));
                    }
                    catch (Exception exc)
                    {
                        MyUtil.msgError(exc);
                    }
                });

                progressDialog.showDialog();
            }
            catch (Exception exc)
            {
                MyUtil.msgError(exc);
            }
        }

        public void show()
        {
            Dialog.Show();
        }

    }
}
