/*
 * Keeps one user's registration account (email, password, full name) and exchanges it with a
 * registration web service through HTTP GET requests. Each reply is handed to importXML, which
 * rebuilds the shared state: emailObject, errorV and, when asked, productNumberV. Because every
 * request resets that state, callers check isError() and getErrors() right after each call, before
 * the next request replaces them. registerSharewareTypes and registerProductNumber chain the
 * requests: list product numbers, register the user if the server returned no account, add this
 * computer to a product number online, then write and save the matching local records through
 * MyRegUtil.myReg. Unregistering runs the other way: removal online first, then local records are
 * cleared only when the given computer identifiers match this machine.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace TormeNia.Main {
public class MyRegWeb {
    /// <summary>
    /// Account email. When it is empty, most request methods return early or send no request.
    /// </summary>
    public System.String email;
    /// <summary>
    /// Password kept in plain form here; it is passed through getEncryptedEmailPassword each time
    /// it goes into a request URL.
    /// </summary>
    public System.String password;
    
    public System.String fullname;
    
    /// <summary>
    /// Account data from the last reply that held an email element. importXML sets it to null at
    /// its start, so it reflects only the most recent request.
    /// </summary>
    public MyRegWebEmail emailObject;
    
    /// <summary>
    /// Product numbers parsed from a reply. importXML replaces it only when initProductNumbers is
    /// true, so it stays null until the first such import and survives imports made with false.
    /// </summary>
    public MyVector productNumberV;
    
    /// <summary>
    /// Optional progress sink. When it is null, no progress messages are sent.
    /// </summary>
    public MyStopInterface stopInterface;
    /// <summary>
    /// Error texts from the last import. importXML replaces this vector on every call, so errors
    /// never carry over from one request to the next.
    /// </summary>
    public MyVector errorV = new MyVector(1);
    
    /// <summary>
    /// Null arguments become empty strings, so later isEmpty checks and URL encoding never receive
    /// null from these fields.
    /// </summary>
    public MyRegWeb(System.String email, System.String password, System.String fullname) {
        if (email == null) {
            email = "";
        }
        if (password == null) {
            password = "";
        }
        if (fullname == null) {
            fullname = "";
        }
        this.email = email;
        this.password = password;
        this.fullname = fullname;
    }

    /// <summary>
    /// Builds an instance from the stored user settings instead of from explicit values.
    /// </summary>
    public static MyRegWeb getDefRegWeb() {
        MyRegWeb result = new MyRegWeb("", "", "");
        fillDef(result);
        return result;
    }
    /// <summary>
    /// Reads the stored email, name and encrypted password from sysDataDb. The password is
    /// decrypted before it is assigned, so the fields always hold the plain form, and any missing
    /// value becomes an empty string.
    /// </summary>
    public static void  fillDef(MyRegWeb regWeb) {
        System.String emailStr = AppUtil.sysDataDb.getProperty("USEREMAIL");
        System.String passwordStr = AppUtil.sysDataDb.getProperty("USERPW");
        passwordStr = MyRegWeb.getDecryptedEmailPassword(passwordStr);
        System.String nameStr = AppUtil.sysDataDb.getProperty("USERNAME");
        if (emailStr == null)
            emailStr = "";
        if (passwordStr == null)
            passwordStr = "";
        if (nameStr == null)
            nameStr = "";
        regWeb.email = emailStr;
        regWeb.password = passwordStr;
        regWeb.fullname = nameStr;
    }
    /// <summary>
    /// Both password helpers take their key from getEmailPasswordPw. A value encrypted here
    /// therefore round-trips through getDecryptedEmailPassword, and the server-side email element
    /// password is decrypted the same way in importXML.
    /// </summary>
    public static System.String getEncryptedEmailPassword(System.String textStr) {
        System.String textPasswordStr = getEmailPasswordPw();
        return MyUtilBase.stringToEncryptedBase64String(textStr, textPasswordStr);
    }
    public static System.String getDecryptedEmailPassword(System.String textEncryptedBase64Str) {
        System.String textPasswordStr = getEmailPasswordPw();
        return MyUtilBase.encryptedBase64StringToString(textEncryptedBase64Str, textPasswordStr);
    }
    /// <summary>
    /// Key shared by the encrypt and decrypt helpers. Changing it means passwords stored or
    /// returned under the old key no longer decrypt.
    /// </summary>
    public static System.String getEmailPasswordPw() {
        return "EMAIL_PASSWORD_KEY_PLACEHOLDER";
    }

    /// <summary>
    /// Passing null disables the shareware-type filter, so every eligible product number is
    /// considered.
    /// </summary>
    public MyVector registerAll() {
        return registerSharewareTypes(null);
    }
    
    /// <summary>
    /// Registers this computer under the account's product numbers and returns one SharewareTypes
    /// entry per successful registerProductNumber call, so the same entry can appear more than
    /// once. It returns null when there is no email, when a request fails, or when any registration
    /// fails. In the last case, registrations already done stay in place but the partial result is
    /// discarded. A non-null toRegisterSharewareTypeV limits registration to products that cover at
    /// least one listed type.
    /// </summary>
    public MyVector registerSharewareTypes(MyVector toRegisterSharewareTypeV) {
        MyVector result = new MyVector();
        if (MyUtilBase.isEmpty(email))
            return null;
        // Fetches the product list first. Its importXML also rebuilds emailObject from the same
        // reply, which the account check below relies on.
        listProductNumbers();
        if (isError()) {
            MyUtilBase.msgError(getErrors());
            return null;
        }
        // No email element in the list reply means the server holds no account, so one is created.
        // registerUser imports with initProductNumbers false, so the list just fetched survives.
        if (emailObject == null || MyUtilBase.isEmpty(emailObject.email)) {
            registerUser("");
            if (isError()) {
                MyUtilBase.msgError(getErrors());
                return null;
            }
        }
        else if (fullname != null && !((System.String) fullname).Equals((System.Object) emailObject.fullname)) {
            // A full name that differs from the server's copy is sent again through the same
            // REG_USER request.
            registerUser("");
            if (isError()) {
                MyUtilBase.msgError(getErrors());
                return null;
            }
        }
        // Snapshot of installed records, taken once and reused for every product in every pass.
        MyVector registeredRecordV = MyRegUtil.getInstalledRecords();
        // Local reference that the nested loops walk.
        MyVector productNumberV = this.productNumberV;
        // Four passes in priority order. Pass 1 takes products already tied to this computer, pass
        // 2 takes bundles of two or more types with a free license, pass 3 takes any product with
        // a free license, and pass 4 takes expiring products. Products with an expiration date are
        // excluded from passes 1 to 3 and only reach pass 4. For example, an expiring product with
        // free licenses is considered only in pass 4, where licenses are not checked.
        for (int levelIndex = 1; levelIndex <= 4; levelIndex ++) {
            for (int productNumberVIndex = 0; productNumberVIndex < productNumberV.size(); productNumberVIndex ++) {
                MyRegWebProductNumber productNumber = (MyRegWebProductNumber) productNumberV.get(productNumberVIndex);
                MyRegWebProductNumber.SharewareTypes sharewareTypes = productNumber.getSharewareTypes();
                // Reports each product once per pass, so the same product number can be shown up
                // to four times.
                if (stopInterface != null)
                    stopInterface.displayMessage("registerAll", productNumber.productnumber, "", null);
                // Because && binds tighter than ||, this reads as (expires and today is past the
                // expiration) or (expires and its request date is past the expiration). For
                // example, a product expiring on day D is skipped from day D+1 onward, but not on
                // day D itself.
                if (productNumber.expirationDate != null && MyUtilBase.compare(MyUtilBase.getOnlyDate(MyUtilBase.getTodayNow()), productNumber.expirationDate) > 0 || productNumber.expirationDate != null && productNumber.requestDate != null && MyUtilBase.compare(MyUtilBase.getOnlyDate((Date) productNumber.requestDate), productNumber.expirationDate) > 0)
                    continue;
                bool levelFound = false;
                if (levelIndex == 1) {
                    if (productNumber.isThisCoumputer())
                        levelFound = true;
                    if (productNumber.expirationDate != null)
                        levelFound = false;
                }
                else if (levelIndex == 2) {
                    if (sharewareTypes.sharewareTypeV.size() >= 2 && productNumber.getAvailableLicenseNumber() > 0)
                        levelFound = true;
                    if (productNumber.expirationDate != null)
                        levelFound = false;
                }
                else if (levelIndex == 3) {
                    if (productNumber.getAvailableLicenseNumber() > 0)
                        levelFound = true;
                    if (productNumber.expirationDate != null)
                        levelFound = false;
                }
                else if (levelIndex == 4) {
                    if (productNumber.expirationDate != null)
                        levelFound = true;
                }
                if (!levelFound)
                    continue;
                // Becomes true as soon as any installed record's type belongs to this product. The
                // block after the record loop runs only when none does.
                bool notRegisteredBaseExists = false;
                int registeredRecordVSizeI = registeredRecordV.size();
                for (int registeredRecordVIndex = 0; registeredRecordVIndex < registeredRecordVSizeI; registeredRecordVIndex ++) {
                    MyRegRecord registerRecord = (MyRegRecord) registeredRecordV.get(registeredRecordVIndex);
                    if (!notRegisteredBaseExists) {
                        if (sharewareTypes.sharewareTypeV.contains(registerRecord.shareware))
                            notRegisteredBaseExists = true;
                    }
                    // For a record that is unregistered or flagged needReregister, the product is
                    // registered if it covers the record's type and the type passes the filter.
                    // This happens once per such record, so a product covering two such records is
                    // registered twice.
                    if (!(MyRegUtil.myReg.isRegistered(registerRecord)) || registerRecord.needReregister) {
                        levelFound = false;
                        if (sharewareTypes.sharewareTypeV.contains(registerRecord.shareware))
                            levelFound = true;
                        if (levelFound) {
                            levelFound = true;
                            if (toRegisterSharewareTypeV != null && !toRegisterSharewareTypeV.contains(registerRecord.shareware))
                                levelFound = false;
                            if (levelFound) {
                                // Any failure aborts the whole method. registerProductNumber has
                                // already shown its own error message by then.
                                if (!registerProductNumber(productNumber.productnumber))
                                    return null;
                                result.add(sharewareTypes);
                            }
                        }
                    }
                }
                // When no installed record matches the product, it is still registered if at least
                // one of its types is not yet registered, and, with a filter, at least one of its
                // types is listed in the filter.
                if (!notRegisteredBaseExists && sharewareTypes.sharewareTypeV.size() != 0) {
                    levelFound = false;
                    int NotRegisteredBaseExistsSizeI = sharewareTypes.sharewareTypeV.size();
                    for (int notRegisteredBaseExistsIndex = 0; notRegisteredBaseExistsIndex < NotRegisteredBaseExistsSizeI; notRegisteredBaseExistsIndex ++) {
                        System.String NotRegisteredBaseExists = (System.String) sharewareTypes.sharewareTypeV.get(notRegisteredBaseExistsIndex);
                        if (!(MyRegUtil.myReg.isRegistered(NotRegisteredBaseExists))) {
                            levelFound = true;
                            break;
                        }
                    }
                    if (levelFound) {
                        if (toRegisterSharewareTypeV != null) {
                            levelFound = false;
                            int toRegisterSizeI = sharewareTypes.sharewareTypeV.size();
                            for (int toRegisterIndex = 0; toRegisterIndex < toRegisterSizeI; toRegisterIndex ++) {
                                System.String toRegisterShareware = (System.String) sharewareTypes.sharewareTypeV.get(toRegisterIndex);
                                if (toRegisterSharewareTypeV.contains(toRegisterShareware)) {
                                    levelFound = true;
                                    break;
                                }
                            }
                        }
                        if (levelFound) {
                            if (!registerProductNumber(productNumber.productnumber))
                                return null;
                            result.add(sharewareTypes);
                        }
                    }
                }
            }
        }
        return result;
    }
    
    /// <summary>
    /// Lists shareware types of installed records that are unregistered or need re-registration,
    /// that some product number covers, but where no covering product has a free license. Types
    /// that no product covers are left out. It returns null without an email. productNumberV must
    /// already have been filled by an import, because it is read without a null check.
    /// </summary>
    public MyVector getModulesWithoutEnoughLicenses() {
        MyVector result = new MyVector();
        if (MyUtilBase.isEmpty(email))
            return null;
        MyVector registeredRecordV = MyRegUtil.getInstalledRecords();
        int registeredRecordVSizeI = registeredRecordV.size();
        for (int registeredRecordVIndex = 0; registeredRecordVIndex < registeredRecordVSizeI; registeredRecordVIndex ++) {
            MyRegRecord registerRecord = (MyRegRecord) registeredRecordV.get(registeredRecordVIndex);
            if (!(MyRegUtil.myReg.isRegistered(registerRecord)) || registerRecord.needReregister) {
                bool licenseExists = false;
                bool availableLicenseExists = false;
                int productNumberVSizeI = productNumberV.size();
                for (int productNumberVIndex = 0; productNumberVIndex < productNumberVSizeI; productNumberVIndex ++) {
                    MyRegWebProductNumber productNumber = (MyRegWebProductNumber) productNumberV.get(productNumberVIndex);
                    if (productNumber.getSharewareTypes().sharewareTypeV.contains(registerRecord.shareware)) {
                        licenseExists = true;
                        // One covering product with a free license is enough, so the search stops
                        // there.
                        if (productNumber.getAvailableLicenseNumber() > 0) {
                            availableLicenseExists = true;
                            break;
                        }
                    }
                }
                if (licenseExists && !availableLicenseExists) {
                    // addUnique keeps each type once even when several records share it.
                    result.addUnique(registerRecord.shareware);
                }
            }
        }
        return result;
    }
    
    /// <summary>
    /// Platform tag sent with every request.
    /// </summary>
    public static System.String getPlatformStr() {
        if (!(AppUtil.isAndroid()))
            return "PC";
        else
            return "ANDROID";
    }
    
    /// <summary>
    /// Creates or updates the account with the name, host locale language and encrypted password.
    /// The reply rebuilds emailObject and errorV but leaves productNumberV untouched. Callers in
    /// this file pass an empty listcode.
    /// </summary>
    public void registerUser(System.String listcode) {
        if (MyUtilBase.isEmpty(email))
            return;
        System.String localeLanguageStr = MyLanguageUtil.getLocaleLanguage();
        System.String resultStr = MyUtilBase.getHttpUrlData("" + MyHomePageUtil.getMyHomePage(false) + "/" + "index.php?option=com_mzscontent" + "&tmpl=component" + "&code=" + "prgreg" + "&operation=" + "REG_USER" + "&listcode=" + MyUtilBase.getURLEncoded(listcode) + "&fullname=" + MyUtilBase.getURLEncoded(fullname) + "&hostlanguage=" + MyUtilBase.getURLEncoded(localeLanguageStr) + "&email=" + MyUtilBase.getURLEncoded(email) + "&pw=" + MyUtilBase.getURLEncoded(MyRegWeb.getEncryptedEmailPassword(password)) + "&language=" + MyUtilBase.getURLEncoded(MyLanguageUtil.getCurLanguageCode()) + "&platform=" + MyUtilBase.getURLEncoded(MyRegWeb.getPlatformStr()) + "&program_type=" + MyUtilBase.getURLEncoded(AppUtil.getProgramType()));
        importXML(resultStr, false);
    }
    /// <summary>
    /// Sends the billing fields held in emailObject, so an earlier import must have set
    /// emailObject; its billing fields come from a billing element that followed an email element.
    /// Otherwise this throws before any request is sent.
    /// </summary>
    public void registerBilling() {
        if (MyUtilBase.isEmpty(email))
            return;
        System.String resultStr = MyUtilBase.getHttpUrlData("" + MyHomePageUtil.getMyHomePage(false) + "/" + "index.php?option=com_mzscontent" + "&tmpl=component" + "&code=" + "prgreg" + "&operation=" + "REG_BILLING" + "&countrycode=" + MyUtilBase.getURLEncoded(emailObject.countrycode) + "&city=" + MyUtilBase.getURLEncoded(emailObject.city) + "&address_1=" + MyUtilBase.getURLEncoded(emailObject.address_1) + "&address_2=" + MyUtilBase.getURLEncoded(emailObject.address_2) + "&zip=" + MyUtilBase.getURLEncoded(emailObject.zip) + "&company=" + MyUtilBase.getURLEncoded(emailObject.company) + "&taxnumber=" + MyUtilBase.getURLEncoded(emailObject.taxnumber) + "&email=" + MyUtilBase.getURLEncoded(email) + "&pw=" + MyUtilBase.getURLEncoded(MyRegWeb.getEncryptedEmailPassword(password)) + "&language=" + MyUtilBase.getURLEncoded(MyLanguageUtil.getCurLanguageCode()) + "&platform=" + MyUtilBase.getURLEncoded(MyRegWeb.getPlatformStr()) + "&programversion=" + MyUtilBase.getURLEncoded("4.5.0") + "&program_type=" + MyUtilBase.getURLEncoded(AppUtil.getProgramType()));
        importXML(resultStr, false);
    }
    /// <summary>
    /// Registers without requesting an ownership change.
    /// </summary>
    public bool registerProductNumber(System.String productNumberStr) {
        return registerProductNumber(productNumberStr, false);
    }
    
    /// <summary>
    /// Runs the full sequence: refresh the account, create it if missing, load the product list if
    /// none is held, reject an expired product, add this computer online, then write and save the
    /// local records. It returns false after showing an error, or returns false silently for an
    /// expired product. newOwner only adds a flag to the online request.
    /// </summary>
    public bool registerProductNumber(System.String productNumberStr, bool newOwner) {
        if (MyUtilBase.isEmpty(email)) {
            MyUtilBase.msgError(MyUtil.fordit("You_must_fill_in_the_email_field_"));
            return false;
        }
        // listEmail clears productNumberV only indirectly: its import keeps the list, because it
        // passes initProductNumbers false.
        listEmail();
        if (isError()) {
            MyUtilBase.msgError(getErrors());
            return false;
        }
        if (emailObject == null || MyUtilBase.isEmpty(emailObject.email)) {
            registerUser("");
            if (isError()) {
                MyUtilBase.msgError(getErrors());
                return false;
            }
        }
        // The product list is fetched only when none is held, so a list loaded earlier by the
        // caller is reused as it is.
        if (productNumberV == null || productNumberV.size() == 0) {
            listProductNumbers();
            if (isError()) {
                MyUtilBase.msgError(getErrors());
                return false;
            }
        }
        // A product number not found in the list gives null. The expiry checks are then skipped
        // and the local record is written without salesperson, string1Str or expirationDate.
        MyRegWebProductNumber productNumber = getProductNumber(productNumberStr);
        if (productNumber != null && productNumber.expirationDate != null) {
            if (MyUtilBase.compare(MyUtilBase.getOnlyDate(MyUtilBase.getTodayNow()), productNumber.expirationDate) > 0)
                return false;
            if (productNumber.requestDate != null && MyUtilBase.compare(MyUtilBase.getOnlyDate((Date) productNumber.requestDate), productNumber.expirationDate) > 0)
                return false;
        }
        // The local write happens only after the server accepted the computer. An error here
        // leaves local records unchanged.
        registerProductNumberInWeb(productNumberStr, newOwner);
        if (isError()) {
            MyUtilBase.msgError(getErrors());
            return false;
        }
        registerProductNumberInDatabase(productNumberStr, email, fullname, productNumber);
        // Saves changed records and then copies them for all users. unregisterProductNumber uses
        // the same two calls.
        MyRegUtil.myReg.saveRecordsIfChanged();
        MyRegUtil.myReg.saveRecordsForAllUsers();
        return true;
    }
    /// <summary>
    /// Writes one local record per shareware type derived from the product number string, creating
    /// records through getRecord(…, true). Days restart from startDays with a minimum of 1, and
    /// missing maxDate and lastDate are set to now. An expiring product leaves the record free of
    /// product, user and host data and sets days to the remaining days. Otherwise the record is
    /// bound to this user and host and needReregister is cleared. It returns true when at least one
    /// type was written.
    /// </summary>
    private static bool registerProductNumberInDatabase(System.String cdNumberStr, System.String userEmailStr, System.String userNameStr, MyRegWebProductNumber productNumber) {
        System.String hostNameStr = MyUtil.getHostName();
        if (hostNameStr == null)
            hostNameStr = "";
        hostNameStr = ((System.String) hostNameStr).Trim();
        bool recordRegistered = false;
        MyRegWebProductNumber.SharewareTypes sharewareTypes = MyRegWebProductNumber.getSharewareTypes(cdNumberStr);
        int sharewareTypesSizeI = sharewareTypes.sharewareTypeV.size();
        for (int sharewareTypesIndex = 0; sharewareTypesIndex < sharewareTypesSizeI; sharewareTypesIndex ++) {
            System.String shareware = (System.String) sharewareTypes.sharewareTypeV.get(sharewareTypesIndex);
            MyRegRecord record = MyRegUtil.myReg.getRecord(shareware, true);
            recordRegistered = true;
            record.days = record.startDays;
            if (record.days <= 0)
                record.days = 1;
            if (record.maxDate == null)
                record.maxDate = (System.DateTime?) MyUtilBase.getTodayNow();
            if (record.lastDate == null)
                record.lastDate = (System.DateTime?) MyUtilBase.getTodayNow();
            if (productNumber != null && productNumber.expirationDate != null) {
                // Day difference between today and the expiration, plus one, floored at 0. That
                // result becomes both startDays and days.
                int elapsedDays = MyUtilBase.getDateDiffInDay(MyUtilBase.getOnlyDate(MyUtilBase.getTodayNow()), (Date) productNumber.expirationDate) + 1;
                if (elapsedDays < 0)
                    elapsedDays = 0;
                record.productNumber = "";
                record.userName = "";
                record.userEmail = "";
                record.suspended = false;
                record.host1 = "";
                record.host2 = "";
                record.startDays = elapsedDays;
                record.days = elapsedDays;
                record.salesperson = productNumber.salesperson;
                record.string1Str = productNumber.string1Str;
                record.expirationDate = productNumber.expirationDate;
            }
            else {
                record.productNumber = cdNumberStr;
                record.userName = userNameStr;
                record.userEmail = userEmailStr;
                record.suspended = false;
                record.host1 = MyUtil.getHostName();
                record.host2 = MyUtil.getHostName2();
                record.needReregister = false;
                if (productNumber != null) {
                    record.salesperson = productNumber.salesperson;
                    record.string1Str = productNumber.string1Str;
                    record.expirationDate = productNumber.expirationDate;
                }
            }
            MyRegUtil.myReg.updateRecord(record);
            // Saves after each record rather than once at the end.
            MyRegUtil.myReg.saveRecordsIfChanged();
            // Registering the program's own shareware type also switches the program into
            // registered mode.
            if ((((System.Object) record.shareware).Equals((System.Object) MyModule.getPrgSharewareType())))
                MyRegUtil.setPrgRegModeShareware();
        }
        return recordRegistered;
    }
    /// <summary>
    /// Asks the server to add this computer to the product number. It sends the computer name,
    /// checksum, both host names and the OS platform and version, so the server can later match
    /// this machine. newowner=Y is appended only when newOwner is true.
    /// </summary>
    private void registerProductNumberInWeb(System.String productNumberStr, bool newOwner)
        {
        if (MyUtilBase.isEmpty(email))
            return;
        System.String computerStr = MyUtil.getComputerName();
        System.String computerchecksum = MyRegUtil.getComputerCheckSumStr();
        System.String host1 = MyUtil.getHostName();
        System.String host2 = MyUtil.getHostName2();
        System.String osvserionStr = "";
        osvserionStr += Environment.OSVersion.Platform + " " + Environment.OSVersion.Version;
        System.String url = "";
        url += MyHomePageUtil.getMyHomePage(false) + "/";
        url += "index.php?option=com_mzscontent";
        url += "&tmpl=component";
        url += "&code=" + "prgreg";
        url += "&operation=" + "REG_ADD_COMPUTER";
        url += "&productnumber=" + MyUtilBase.getURLEncoded(productNumberStr);
        url += "&computer=" + MyUtilBase.getURLEncoded(computerStr);
        url += "&computerchecksum=" + MyUtilBase.getURLEncoded(computerchecksum);
        url += "&host1=" + MyUtilBase.getURLEncoded(host1);
        url += "&host2=" + MyUtilBase.getURLEncoded(host2);
        url += "&ossystem=" + MyUtilBase.getURLEncoded(osvserionStr);
        url += "&email=" + MyUtilBase.getURLEncoded(email);
        url += "&pw=" + MyUtilBase.getURLEncoded(MyRegWeb.getEncryptedEmailPassword(password));
        url += "&language=" + MyUtilBase.getURLEncoded(MyLanguageUtil.getCurLanguageCode());
        url += "&platform=" + MyUtilBase.getURLEncoded(MyRegWeb.getPlatformStr());
        url += "&program_type=" + MyUtilBase.getURLEncoded(AppUtil.getProgramType());

        if (newOwner) {
            url += "&newowner=Y";
        }
        System.String resultStr = MyUtilBase.getHttpUrlData(url);
        importXML(resultStr, false);
    }
    
    /// <summary>
    /// Asks the server to create a product number for an order. It sends nothing when orderNumber
    /// is empty. The types are joined with "|", so ["A","B"] becomes "A|B". The price is formatted
    /// with two decimals, and the reply replaces productNumberV.
    /// </summary>
    public void createProductNumberInWeb(System.String productName, MyVector productNumberTypeV, float price, System.String currency, System.String expirationType, System.String orderNumber) {
        if (MyUtilBase.isEmpty(orderNumber))
            return ;
        System.String productNumberTypeStr = "";
        int sizeI = productNumberTypeV.size();
        for (int index = 0; index < sizeI; index ++) {
            if (!("".Equals((System.Object) productNumberTypeStr)))
                productNumberTypeStr += "|";
            productNumberTypeStr += productNumberTypeV.get(index);
        }
        System.String computerStr = MyUtil.getComputerName();
        System.String computerchecksum = MyRegUtil.getComputerCheckSumStr();
        System.String host1 = MyUtil.getHostName();
        System.String host2 = MyUtil.getHostName2();
        System.String osvserionStr = "";
        osvserionStr += Environment.OSVersion.Platform + " " + Environment.OSVersion.Version;
        System.String resultStr = MyUtilBase.getHttpUrlData("" + MyHomePageUtil.getMyHomePage(false) + "/" + "index.php?option=com_mzscontent" + "&tmpl=component" + "&code=" + "prgreg" + "&operation=" + "REG_CREATE_PRODUCTNUMBER" + "&productnumbertype=" + MyUtilBase.getURLEncoded(productNumberTypeStr) + "&expirationtype=" + MyUtilBase.getURLEncoded(expirationType) + "&ordernumber=" + MyUtilBase.getURLEncoded(orderNumber) + "&price=" + MyUtilBase.floatToString(price, 2) + "&currency=" + MyUtilBase.getURLEncoded(currency) + "&product_name=" + MyUtilBase.getURLEncoded(productName) + "&computer=" + MyUtilBase.getURLEncoded(computerStr) + "&computerchecksum=" + MyUtilBase.getURLEncoded(computerchecksum) + "&host1=" + MyUtilBase.getURLEncoded(host1) + "&host2=" + MyUtilBase.getURLEncoded(host2) + "&ossystem=" + MyUtilBase.getURLEncoded(osvserionStr) + "&email=" + MyUtilBase.getURLEncoded(email) + "&pw=" + MyUtilBase.getURLEncoded(MyRegWeb.getEncryptedEmailPassword(password)) + "&language=" + MyUtilBase.getURLEncoded(MyLanguageUtil.getCurLanguageCode()) + "&platform=" + MyUtilBase.getURLEncoded(MyRegWeb.getPlatformStr()) + "&program_type=" + MyUtilBase.getURLEncoded(AppUtil.getProgramType()));
        importXML(resultStr, true);
    }
    /// <summary>
    /// Removes a computer online first and touches local records only if that succeeded. The
    /// identifiers may belong to another machine, in which case the local step changes nothing. The
    /// program falls back to freeware mode when the product covers the program's own type.
    /// </summary>
    public void unregisterProductNumber(System.String productNumberStr, System.String computerchecksum, System.String host1, System.String host2) {
        unregisterProductNumberInWeb(productNumberStr, computerchecksum, host1, host2);
        if (isError()) {
            MyUtilBase.msgError(getErrors());
            return ;
        }
        unregisterProductNumberInDatabase(productNumberStr, computerchecksum, host1, host2);
        MyRegUtil.myReg.saveRecordsIfChanged();
        MyRegUtil.myReg.saveRecordsForAllUsers();
        MyRegWebProductNumber.SharewareTypes sharewareTypes = MyRegWebProductNumber.getSharewareTypes(productNumberStr);
        if (sharewareTypes.sharewareTypeV.contains(MyModule.getPrgSharewareType()))
            MyRegUtil.setPrgRegModeFreeware();
    }
    
    /// <summary>
    /// Clears local records only when the given computer matches this one: same checksum, or the
    /// same non-empty host1 or host2, compared case-insensitively. Only records that are currently
    /// registered are cleared. days is set only when startDays is 0, which leaves days at 0.
    /// Nothing is saved here; unregisterProductNumber saves afterwards.
    /// </summary>
    public void unregisterProductNumberInDatabase(System.String productNumberStr, System.String computerchecksum, System.String host1, System.String host2) {
        System.String localComputerchecksum = MyRegUtil.getComputerCheckSumStr();
        System.String localhost1 = MyUtil.getHostName();
        System.String localhost2 = MyUtil.getHostName2();
        bool deleteDone = false;
        if (MyExtensions.equalsIgnoreCase(computerchecksum, localComputerchecksum))
            deleteDone = true;
        if (!(MyUtilBase.isEmpty(localhost1)) && MyExtensions.equalsIgnoreCase(localhost1, host1))
            deleteDone = true;
        if (!(MyUtilBase.isEmpty(localhost2)) && MyExtensions.equalsIgnoreCase(localhost2, host2))
            deleteDone = true;
        if (deleteDone) {
            MyRegWebProductNumber.SharewareTypes sharewareTypes = MyRegWebProductNumber.getSharewareTypes(productNumberStr);
            int sharewareTypesSizeI = sharewareTypes.sharewareTypeV.size();
            for (int sharewareTypesIndex = 0; sharewareTypesIndex < sharewareTypesSizeI; sharewareTypesIndex ++) {
                System.String shareware = (System.String) sharewareTypes.sharewareTypeV.get(sharewareTypesIndex);
                MyRegRecord record = MyRegUtil.myReg.getRecord(shareware, true);
                if (MyRegUtil.myReg.isRegistered(record)) {
                    record.productNumber = "";
                    record.userName = "";
                    record.userEmail = "";
                    record.suspended = false;
                    record.host1 = "";
                    record.host2 = "";
                    if (record.startDays == 0)
                        record.days = record.startDays;
                    record.expirationDate = null;
                    MyRegUtil.myReg.updateRecord(record);
                }
            }
        }
    }
    
    /// <summary>
    /// Sends the caller's identifiers, not this machine's, so a user can release a license held by
    /// another computer.
    /// </summary>
    public void unregisterProductNumberInWeb(System.String productNumberStr, System.String computerchecksum, System.String host1, System.String host2) {
        System.String resultStr = MyUtilBase.getHttpUrlData("" + MyHomePageUtil.getMyHomePage(false) + "/" + "index.php?option=com_mzscontent" + "&tmpl=component" + "&code=" + "prgreg" + "&operation=" + "REG_REMOVE_COMPUTER" + "&productnumber=" + MyUtilBase.getURLEncoded(productNumberStr) + "&computerchecksum=" + MyUtilBase.getURLEncoded(computerchecksum) + "&host1=" + MyUtilBase.getURLEncoded(host1) + "&host2=" + MyUtilBase.getURLEncoded(host2) + "&email=" + MyUtilBase.getURLEncoded(email) + "&pw=" + MyUtilBase.getURLEncoded(MyRegWeb.getEncryptedEmailPassword(password)) + "&language=" + MyUtilBase.getURLEncoded(MyLanguageUtil.getCurLanguageCode()) + "&platform=" + MyUtilBase.getURLEncoded(MyRegWeb.getPlatformStr()) + "&program_type=" + MyUtilBase.getURLEncoded(AppUtil.getProgramType()));
        importXML(resultStr, false);
    }
    /// <summary>
    /// With an empty email no request is made, but importXML still runs on an empty reply, which
    /// clears emailObject and errorV.
    /// </summary>
    public void listEmail() {
        System.String resultStr = "";
        if (!(MyUtilBase.isEmpty(email))) {
            resultStr = MyUtilBase.getHttpUrlData("" + MyHomePageUtil.getMyHomePage(false) + "/" + "index.php?option=com_mzscontent" + "&tmpl=component" + "&code=" + "prgreg" + "&operation=" + "REG_GET_EMAIL" + "&email=" + MyUtilBase.getURLEncoded(email) + "&pw=" + MyUtilBase.getURLEncoded(MyRegWeb.getEncryptedEmailPassword(password)) + "&language=" + MyUtilBase.getURLEncoded(MyLanguageUtil.getCurLanguageCode()) + "&platform=" + MyUtilBase.getURLEncoded(MyRegWeb.getPlatformStr()) + "&program_type=" + MyUtilBase.getURLEncoded(AppUtil.getProgramType()));
        }
        importXML(resultStr, false);
    }
    
    public void listProductNumbers() {
        listProductNumbers("");
    }
    /// <summary>
    /// ordernumber is optional and is added to the query only when non-empty, to narrow the list.
    /// </summary>
    public void listProductNumbers(System.String ordernumber) {
        System.String resultStr = "";
        if (!(MyUtilBase.isEmpty(email))) {
            System.String url = "";
            url += MyHomePageUtil.getMyHomePage(false) + "/";
            url += "index.php?option=com_mzscontent";
            url += "&tmpl=component";
            url += "&code=" + "prgreg";
            url += "&operation=" + "REG_LIST";
            url += "&email=" + MyUtilBase.getURLEncoded(email);
            url += "&pw=" + MyUtilBase.getURLEncoded(MyRegWeb.getEncryptedEmailPassword(password));
            url += "&language=" + MyUtilBase.getURLEncoded(MyLanguageUtil.getCurLanguageCode());
            url += "&platform=" + MyUtilBase.getURLEncoded(MyRegWeb.getPlatformStr());
            url += "&program_type=" + MyUtilBase.getURLEncoded(AppUtil.getProgramType());

            if (!(MyUtilBase.isEmpty(ordernumber)))
                url += "&ordernumber=" + MyUtilBase.getURLEncoded(ordernumber);
            resultStr = MyUtilBase.getHttpUrlData(url);
        }
        // Replaces the product list. A reply without errors is cached under the registration id so
        // listProductNumbersFromDb can rebuild the list without a request. With an empty email, an
        // empty reply is cached and the list becomes empty.
        importXML(resultStr, true);
        if (!(isError()))
            AppUtil.sysDataDb.setRegXmlRegWeb(MyRegUtil.myReg.getRegId(), resultStr);
    }
    /// <summary>
    /// Rebuilds productNumberV, emailObject and errorV from the reply cached by listProductNumbers.
    /// </summary>
    public void listProductNumbersFromDb() {
        System.String xmlStr = AppUtil.sysDataDb.getRegXmlRegWeb(MyRegUtil.myReg.getRegId());
        importXML(xmlStr, true);
    }
    
    /// <summary>
    /// Asks the server to mail the account. The import uses initProductNumbers true, so
    /// productNumberV is replaced by whatever productnumber elements the reply contains.
    /// </summary>
    public void sendEmail(System.String subject, System.String text_html) {
        System.String resultStr = "";
        if (!(MyUtilBase.isEmpty(email))) {
            resultStr = MyUtilBase.getHttpUrlData("" + MyHomePageUtil.getMyHomePage(false) + "/" + "index.php?option=com_mzscontent" + "&tmpl=component" + "&code=" + "prgreg" + "&operation=" + "REG_SEND_EMAIL" + "&subject=" + MyUtilBase.getURLEncoded(subject) + "&text_html=" + MyUtilBase.getURLEncoded(text_html) + "&email=" + MyUtilBase.getURLEncoded(email) + "&pw=" + MyUtilBase.getURLEncoded(MyRegWeb.getEncryptedEmailPassword(password)) + "&language=" + MyUtilBase.getURLEncoded(MyLanguageUtil.getCurLanguageCode()) + "&platform=" + MyUtilBase.getURLEncoded(MyRegWeb.getPlatformStr()) + "&program_type=" + MyUtilBase.getURLEncoded(AppUtil.getProgramType()));
        }
        importXML(resultStr, true);
    }
    
    /// <summary>
    /// Parses a reply into the shared state. It resets emailObject and errorV and, when
    /// initProductNumbers is true, productNumberV. It then walks the parsed elements in order:
    /// email and billing fill emailObject, productnumber opens an entry, computer attaches to the
    /// open entry, the matching end tag stores the entry, and error adds a message.
    /// </summary>
    public void importXML(System.String xmlStr, bool initProductNumbers) {
        if (initProductNumbers)
            productNumberV = new MyVector();
        emailObject = null;
        errorV = new MyVector(1);
        // A reply containing both "Fatal error" and ".php" is treated as a server failure. A
        // connection hint plus the plain-text reply is added as an error, and parsing still
        // continues.
        if ((((System.String) xmlStr).IndexOf("Fatal error") != -1) && ((System.String) xmlStr).IndexOf(".php") != -1) {
            System.String fatalErrorStr = MyUtil.fordit("Please_check_your_internet_connection_and_try_it_again_") + "\n\n" + MyUtilBase.htmlToPlain(xmlStr);
            if (!MyUtilBase.isEmpty(fatalErrorStr))
                errorV.add(fatalErrorStr);
        }
        MyHTMLParser myHTMLParser = new MyHTMLParser();
        myHTMLParser.isDecodeHtml = true;
        myHTMLParser.parse("" + xmlStr);
        // Product currently open between its start and end tags. Computer elements outside an open
        // product are ignored, and a product without an end tag is never added to the list.
        MyRegWebProductNumber productNumber = null;

        if (stopInterface != null)
            stopInterface.displayMessage("importXML", "START", "", null);
        int elemVSizeI = myHTMLParser.elemV.size();
        for (int elemVIndex = 0; elemVIndex < elemVSizeI; elemVIndex ++) {
            MyHtmlElement elem = myHTMLParser.getElem(elemVIndex);
            if (elem.isStartTag) {
                if (((System.String) "email").Equals((System.Object) elem.tagName)) {
                    //   EMAIL
                    emailObject = new MyRegWebEmail();
                    emailObject.email = elem.getAttributeValue("email");
                    emailObject.password = elem.getAttributeValue("password");
                    if (!MyUtilBase.isEmpty(emailObject.password))
                        emailObject.password = MyRegWeb.getDecryptedEmailPassword(emailObject.password);
                    emailObject.fullname = elem.getAttributeValue("fullname");
                    emailObject.language = elem.getAttributeValue("language");
                    emailObject.hostlanguage = elem.getAttributeValue("hostlanguage");
                    System.String dateStr = elem.getAttributeValue("createdate");
                    if (!MyUtilBase.isEmpty(dateStr))
                        emailObject.createdate = (System.DateTime) MyUtilBase.getInstallDateTime(dateStr);
                }
                else if (((System.String) "billing").Equals((System.Object) elem.tagName)) {
                    //   BILLING
                    if (emailObject != null) {
                        emailObject.countrycode = elem.getAttributeValue("countrycode");
                        emailObject.city = elem.getAttributeValue("city");
                        emailObject.address_1 = elem.getAttributeValue("address_1");
                        emailObject.address_2 = elem.getAttributeValue("address_2");
                        emailObject.zip = elem.getAttributeValue("zip");
                        emailObject.company = elem.getAttributeValue("company");
                        emailObject.taxnumber = elem.getAttributeValue("taxnumber");
                    }
                }
                else if (((System.String) "productnumber").Equals((System.Object) elem.tagName)) {
                    //   PRODUCTNUMBER
                    productNumber = new MyRegWebProductNumber();
                    productNumber.productnumber = elem.getAttributeValue("productnumber");
                    productNumber.reglevel = MyUtilBase.stringToInt(elem.getAttributeValue("reglevel"));
                    productNumber.licensenumber = MyUtilBase.stringToInt(elem.getAttributeValue("licensenumber"));
                    productNumber.salesperson = elem.getAttributeValue("salesperson");
                    productNumber.string1Str = elem.getAttributeValue("string1");
                    if (!MyUtilBase.isEmpty(productNumber.string1Str))
                        productNumber.string1Str = MyUtilBase.getURLDecoded(productNumber.string1Str);
                    System.String dateStr = elem.getAttributeValue("expirationdate");
                    if (!MyUtilBase.isEmpty(dateStr)) {
                        productNumber.expirationDate = (System.DateTime?) MyUtilBase.getInstallDateTime(dateStr);
                    }
                    dateStr = elem.getAttributeValue("createdate");
                    if (!MyUtilBase.isEmpty(dateStr)) {
                        productNumber.createdate = (System.DateTime?) MyUtilBase.getInstallDateTime(dateStr);
                    }
                    dateStr = elem.getAttributeValue("requestdate");
                    if (!MyUtilBase.isEmpty(dateStr)) {
                        productNumber.requestDate = (System.DateTime?) MyUtilBase.getInstallDateTime(dateStr);
                    }
                }
                else if (((System.String) "computer").Equals((System.Object) elem.tagName)) {
                    //   COMPUTER
                    if (productNumber != null) {
                        MyRegWebProductNumberComputer productNumberComputer = new MyRegWebProductNumberComputer();
                        productNumberComputer.computer = elem.getAttributeValue("computer");
                        productNumberComputer.computerchecksum = elem.getAttributeValue("computerchecksum");
                        productNumberComputer.host1 = elem.getAttributeValue("host1");
                        productNumberComputer.host2 = elem.getAttributeValue("host2");
                        productNumberComputer.platform = elem.getAttributeValue("platform");
                        productNumberComputer.ossystem = elem.getAttributeValue("ossystem");
                        System.String dateStr = elem.getAttributeValue("createdate");
                        if (!MyUtilBase.isEmpty(dateStr))
                            productNumberComputer.createdate = (System.DateTime) MyUtilBase.getInstallDateTime(dateStr);
                        productNumber.computerV.add(productNumberComputer);
                    }
                }
                else if (((System.String) "error").Equals((System.Object) elem.tagName)) {
                    System.String errorStr = elem.getAttributeValue("error");
                    // Empty error attributes are ignored, so isError() stays false for them.
                    if (!MyUtilBase.isEmpty(errorStr))
                        errorV.add(errorStr);
                }
            }
            else if (elem.isEndTag && ((System.String) elem.tagName).Equals((System.Object) "productnumber")) {
                if (productNumber != null) {
                    // Assumes productNumberV exists. It does when initProductNumbers was true or a
                    // list was imported earlier.
                    productNumberV.add(productNumber);
                    productNumber = null;
                }
            }
        }
        if (stopInterface != null)
            stopInterface.displayMessage("importXML", "END", "", null);
    }
    
    /// <summary>
    /// True when the last import recorded at least one error.
    /// </summary>
    public bool isError() {
        if (errorV != null && errorV.size() > 0)
            return true;
        return false;
    }
    /// <summary>
    /// Joins the errors with newlines and no trailing separator, so ["a","b"] gives "a\nb". With no
    /// errors it returns an empty string.
    /// </summary>
    public System.String getErrors() {
        System.String result = "";
        if (errorV != null) {
            int sizeI = errorV.size();
            for (int index = 0; index < sizeI; index ++) {
                if (!(((System.String) result).Equals("")))
                    result += "\n";
                result += errorV.get(index);
            }
        }
        return result;
    }
    /// <summary>
    /// Case-insensitive lookup that returns the first match, or null when nothing matches or no
    /// list is loaded.
    /// </summary>
    public MyRegWebProductNumber getProductNumber(System.String cdNumber) {
        if (productNumberV != null) {
            int sizeI = productNumberV.size();
            for (int index = 0; index < sizeI; index ++) {
                MyRegWebProductNumber productNumber = (MyRegWebProductNumber) productNumberV.get(index);
                if (MyExtensions.equalsIgnoreCase(cdNumber, productNumber.productnumber)) {
                    return productNumber;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Collects the product numbers that their own isThisCoumputer check ties to this machine.
    /// </summary>
    public MyVector getProductNumbersForThisComputer() {
        MyVector result = new MyVector();
        if (productNumberV != null) {
            int sizeI = productNumberV.size();
            for (int index = 0; index < sizeI; index ++) {
                MyRegWebProductNumber productNumber = (MyRegWebProductNumber) productNumberV.get(index);
                if (productNumber.isThisCoumputer())
                    result.add(productNumber);
            }
        }
        return result;
    }
    /// <summary>
    /// Product numbers that cover the given type, optionally only those with a free license.
    /// Bundles of more than one type are inserted at the front, so they come before single-type
    /// products. For example, a list [single X, bundle X+Y] yields [bundle X+Y, single X], and
    /// several bundles end up in reverse list order.
    /// </summary>
    public MyVector getProductNumbersForShareware(System.String shareware, bool checkAvailability) {
        MyVector result = new MyVector();
        if (productNumberV != null) {
            int sizeI = productNumberV.size();
            for (int index = 0; index < sizeI; index ++) {
                MyRegWebProductNumber productNumber = (MyRegWebProductNumber) productNumberV.get(index);
                MyRegWebProductNumber.SharewareTypes sharewareTypes = productNumber.getSharewareTypes();
                if (sharewareTypes.sharewareTypeV.contains(shareware)) {
                    bool ok = true;
                    if (checkAvailability && productNumber.getAvailableLicenseNumber() <= 0)
                        ok = false;
                    if (ok) {
                        if (sharewareTypes.sharewareTypeV.size() > 1)
                            result.add(0, productNumber);
                        else
                            result.add(productNumber);
                    }
                }
            }
        }
        return result;
    }
}
}
