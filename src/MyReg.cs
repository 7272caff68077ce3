/*
 * Keeps an in-memory map of registration records keyed by their shareware string, and syncs it
 * with a database registry and a set of encrypted reg files. myInit must run first. It resolves
 * reg_id for regName, loads each stored XML row into the map, then reads the shared run-path reg
 * file (not on Android) and every file in saveFileNameV, merging each record through
 * correctRecord. updateRecord writes a record to the database, puts it in the map and raises the
 * changed flag that saveRecordsIfChanged checks before rewriting the listed files. The is*
 * predicates derive trial and registration status from userEmail, days, suspended and
 * expirationDate.
 */
using System;
using TormeNia;
using TormeNia.Main;

namespace TormeNia.Main
{
    public class MyReg
    {
        /// <summary>
        /// Maps each shareware string to its MyRegRecord. Values are held as Object, so every read
        /// casts back to MyRegRecord.
        /// </summary>
        public MyHashMap<Object, Object> recordHashMap;
        /// <summary>
        /// Name under which sysDataDb keeps this registry; myInit turns it into reg_id.
        /// </summary>
        String regName = MyHomePageUtil.getMyWWWHomePage(false);
        /// <summary>
        /// Stays 0 until myInit runs; updateRecord writes details under whatever id this holds.
        /// </summary>
        int reg_id = 0;
        /// <summary>
        /// File names read by myInit and written by saveRecords. A name containing File.separator
        /// is opened as a path; any other name goes through AppUtil.bibleDiscovery.
        /// </summary>
        public MyVector saveFileNameV = new MyVector();
        /// <summary>
        /// Set by updateRecord and cleared by saveRecordsIfChanged only after saveRecords returns.
        /// </summary>
        bool changed = false;
        public MyReg()
        {
            recordHashMap = new MyHashMap<Object, Object>();
        }
        public int getRegId()
        {
            return reg_id;
        }
        public void myInit()
        {
            try
            {
                // A result of zero or less means no registry exists yet, so setReg creates one and
                // returns the id used from here on.
                reg_id = AppUtil.sysDataDb.getRegId(regName);
                if (reg_id <= 0)
                {
                    reg_id = AppUtil.sysDataDb.setReg(reg_id, regName);
                }

                // Each row carries one record serialized by getXML in its xml_content column.
                MyDataStore regdetails = AppUtil.sysDataDb.getRegDetails(reg_id);
                for (int r = 0; r < regdetails.getRowCount(); r++)
                {
                    // A row that fails to parse is skipped, and the remaining rows still load.
                    try
                    {
                        String xmlStr = regdetails.getStringValueAt(r, "xml_content");
                        MyRegRecord secretRecord1 = new MyRegRecord();
                        secretRecord1.importXML(xmlStr);
                        // A record without a shareware string has no map key, so it is dropped.
                        if (MyUtilBase.isEmpty(secretRecord1.shareware))
                        {
                            continue;
                        }
                        recordHashMap.put(secretRecord1.shareware, secretRecord1);
                        {
                            // A record stays as loaded if host1 matches the current host name, or
                            // host2 matches a non-empty second host name, both compared
                            // case-insensitively. Otherwise it is rebound to this machine, and its
                            // productNumber, userName and userEmail are cleared. This makes
                            // isRegistered false unless expirationDate still lies ahead, and the
                            // result is persisted at once.
                            String hostName = MyUtil.getHostName();
                            String hostName2 = MyUtil.getHostName2();
                            {
                                bool isOK = false;
                                if (secretRecord1.host1.equalsIgnoreCase(hostName))
                                {
                                    isOK = true;
                                }
                                if (!MyUtilBase.isEmpty(hostName2) && hostName2.equalsIgnoreCase(secretRecord1.host2))
                                {
                                    isOK = true;
                                }
                                if (!isOK)
                                {
                                    secretRecord1.host1 = hostName;
                                    secretRecord1.host2 = hostName2;
                                    secretRecord1.productNumber = "";
                                    secretRecord1.userName = "";
                                    secretRecord1.userEmail = "";
                                    updateRecord(secretRecord1);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            catch (System.Exception e)
            {
            }
            // Starting at -1 adds the shared run-path file ahead of the listed ones. With two
            // names in saveFileNameV, three files are tried, and any that do not exist are
            // skipped.
            for (int d = -1; d < saveFileNameV.size(); d++)
            {
                try
                {
                    String fileName;
                    if (d == -1)
                    {
                        if (AppUtil.isAndroid())
                        {
                            continue;
                        }
                        // Same file name that saveRecordsForAllUsers writes to.
                        fileName = MyUtilBase.getAbsolutePath(MyDbUtil.getConfigRunPath()) + File.separator + "reg." + MyDbUtil.propertiesStr();
                    }
                    else
                    {
                        fileName = (String)saveFileNameV.get(d);
                    }
                    File f = new File(fileName);
                    if (!f.exists())
                    {
                        continue;
                    }
                    // The whole file is read into one buffer, so its length is cast to int.
                    long size = f.length();
                    byte[] bImage = new byte[(int)size];
                    System.IO.BinaryReader i;
                    if (fileName.indexOf(File.separator) != -1)
                    {
                        i = new System.IO.BinaryReader(System.IO.File.OpenRead(fileName));
                    }
                    else
                    {
                        i = AppUtil.bibleDiscovery.openFileInput(fileName);
                    }
                    i.Read(bImage, 0, (int)size);
                    i.Close();

                    // A file is a run of length-prefixed blocks written by MyRegRecord.getBytes.
                    MyVector recordVector = MyRegRecord.getRecordsFromBytes(bImage);
                    for (int r = 0; r < recordVector.size(); r++)
                    {
                        try
                        {
                            MyRegRecord secretRecord1 = (MyRegRecord)recordVector.get(r);
                            String hostName = MyUtil.getHostName();
                            String hostName2 = MyUtil.getHostName2();
                            {
                                bool isOK = false;
                                if (secretRecord1.host1.equalsIgnoreCase(hostName))
                                {
                                    isOK = true;
                                }
                                if (!MyUtilBase.isEmpty(hostName2) && hostName2.equalsIgnoreCase(secretRecord1.host2))
                                {
                                    isOK = true;
                                }
                                // Host mismatch clears the same fields as in the database path,
                                // but nothing is persisted here; correctRecord decides what
                                // reaches the map.
                                if (!isOK)
                                {
                                    secretRecord1.host1 = hostName;
                                    secretRecord1.host2 = hostName2;
                                    secretRecord1.productNumber = "";
                                    secretRecord1.userName = "";
                                    secretRecord1.userEmail = "";
                                }
                            }
                            correctRecord(secretRecord1);
                        }
                        catch (Exception e)
                        {
                        }
                    }
                }
                catch (Exception e)
                {
                }
            }
        }
        /// <summary>
        /// If the map has no record for this shareware, the incoming one is stored as it stands;
        /// otherwise the two are merged.
        /// </summary>
        public void correctRecord(MyRegRecord secretRecord1)
        {
            MyRegRecord r1 = getRecord(secretRecord1.shareware);
            if (r1 == null)
            {
                updateRecord(secretRecord1);
                return;
            }
            correctRecord(r1, secretRecord1);
        }
        /// <summary>
        /// Merge order: a registered map record is left untouched, and a registered incoming record
        /// overwrites every value except shareware. Otherwise the later maxDate and lastDate and
        /// the smaller days and startDays are kept. Example: map days 10 and file days 4 gives days
        /// 4, and the record is saved.
        /// </summary>
        void correctRecord(MyRegRecord record, MyRegRecord secretRecord1)
        {
            if (isRegistered(record))
            {
                return;
            }
            if (isRegistered(secretRecord1))
            {
                record.valuesFrom(secretRecord1);
                updateRecord(record);
                return;
            }
            // Zeroing milliseconds on both records makes dates that differ only by milliseconds
            // compare equal. These writes change the objects even when nothing is saved
            // afterwards.
            if (record.maxDate.HasValue)
            {
                record.maxDate = (DateTime?)MyUtilBase.putMillisec((Date)record.maxDate, 0);
            }
            if (secretRecord1.maxDate.HasValue)
            {
                secretRecord1.maxDate = (DateTime?)MyUtilBase.putMillisec((Date)secretRecord1.maxDate, 0);
            }
            if (record.lastDate.HasValue)
            {
                record.lastDate = (DateTime?)MyUtilBase.putMillisec((Date)record.lastDate, 0);
            }
            if (secretRecord1.lastDate.HasValue)
            {
                secretRecord1.lastDate = (DateTime?)MyUtilBase.putMillisec((Date)secretRecord1.lastDate, 0);
            }
            // Local flag that only decides whether to call updateRecord; updateRecord then sets
            // the field of the same name.
            bool changed = false;
            // A map record with no date takes the incoming one, but only if the incoming record
            // actually has a value.
            if (record.maxDate == null || MyUtilBase.compare(secretRecord1.maxDate, record.maxDate) > 0)
            {
                if (secretRecord1.maxDate.HasValue)
                {
                    record.maxDate = secretRecord1.maxDate;
                    changed = true;
                }
            }
            if (record.lastDate == null || MyUtilBase.compare(secretRecord1.lastDate, record.lastDate) > 0)
            {
                if (secretRecord1.lastDate.HasValue)
                {
                    record.lastDate = secretRecord1.lastDate;
                    changed = true;
                }
            }
            // Remaining days only move down through a merge.
            if (secretRecord1.days < record.days)
            {
                record.days = secretRecord1.days;
                changed = true;
            }
            if (secretRecord1.startDays < record.startDays)
            {
                record.startDays = secretRecord1.startDays;
                changed = true;
            }
            if (changed)
            {
                updateRecord(record);
            }
        }
        /// <summary>
        /// Exceptions are swallowed; if saveRecords throws, changed stays set, and the next call
        /// tries again.
        /// </summary>
        public void saveRecordsIfChanged()
        {
            try
            {
                if (changed)
                {
                    saveRecords();
                    changed = false;
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// REGONLYFORME defaults to "Y". The shared file is written only when the property parses
        /// to false, and it holds only registered records, with errors shown to the user.
        /// </summary>
        public void saveRecordsForAllUsers()
        {
            if (!MyUtilBase.stringToBoolean(AppUtil.sysDataDb.getProperty("REGONLYFORME", "Y")))
            {
                String path = MyUtilBase.getAbsolutePath(MyDbUtil.getConfigRunPath());
                File f = new File(path);
                if (!f.exists())
                {
                    f.mkdirs();
                }
                String fileName = path + File.separator + "reg." + MyDbUtil.propertiesStr();
                saveRecords(fileName, true, false, true);
            }
        }
        /// <summary>
        /// The per-user files get only unregistered records, and write errors stay silent.
        /// </summary>
        void saveRecords()
        {
            for (int d = 0; d < saveFileNameV.size(); d++)
            {
                String fileName = (String)saveFileNameV.get(d);
                saveRecords(fileName, false, true, false);
            }
        }
        /// <summary>
        /// Rewrites fileName with the records from MyRegUtil.getAllRecords that pass the
        /// registered/unregistered filter, then resets the file's modification time.
        /// </summary>
        void saveRecords(String fileName, Boolean withRegistered, Boolean withNotRegistered, Boolean withMsgError)
        {
            Date cuttedDate = MyUtilBase.getTodayNow();
            System.IO.BinaryWriter o = null;
            long time = 0;
            File fn = new File(fileName);
            try
            {
                // If the existing file was modified less than 300 days ago, the time restored
                // afterwards is 300 days before that modification. Example: modified 10 days ago,
                // restored to 310 days ago; modified 400 days ago, kept as is. A missing file or a
                // negative result leaves time at 0, and 0 skips the reset.
                if (fn.exists())
                {
                    time = fn.lastModified();
                    if (MyUtilBase.getDateDiffInDay(MyUtilBase.getDateTime(time), cuttedDate) < 300)
                    {
                        time = MyUtilBase.getDateAfterNDay(MyUtilBase.getDateTime(time), -300).getTime();
                        if (time < 0)
                        {
                            time = 0;
                        }
                    }
                }
                String fname = fileName;
                if (fname.indexOf(File.separator) != -1)
                {
                    o = new System.IO.BinaryWriter(System.IO.File.Create(fname));
                }
                else
                {
                    // Names without a separator are deleted first, so the new content does not mix
                    // with the old.
                    AppUtil.bibleDiscovery.deleteFile(fname);
                    o = AppUtil.bibleDiscovery.openFileOutput(fname);
                }
                MyVector vreg = MyRegUtil.getAllRecords();
                for (int tsi = 0; tsi < vreg.size(); tsi++)
                {
                    MyRegRecord record = (MyRegRecord)vreg.get(tsi);
                    Boolean store = false;
                    if (isRegistered(record))
                    {
                        if (withRegistered)
                        {
                            store = true;
                        }
                    }
                    else
                    {
                        if (withNotRegistered)
                        {
                            store = true;
                        }
                    }
                    if (store)
                    {
                        // Each block carries its own length prefix, so blocks can simply be
                        // concatenated and later split by getRecordsFromBytes.
                        byte[] inner = record.getBytes();
                        o.Write(inner, 0, inner.Length);
                    }
                }
            }
            catch (Exception e)
            {
                if (withMsgError)
                {
                    MyUtil.msgError(e);
                }
            }
            finally
            {
                try
                {
                    if (o != null)
                    {
                        o.Close();
                        try
                        {
                            if (time > 0)
                            {
                                // Set after Close, so the final flush cannot overwrite the
                                // restored time.
                                fn.setLastModified(time);
                            }
                        }
                        catch (Exception eee)
                        {
                        }
                        o = null;
                    }
                }
                catch (Exception e)
                {
                }
            }
        }
        /// <summary>
        /// Charges elapsed trial days for an active trial or a record with an expirationDate. A
        /// null or unknown shareware fails both checks and changes nothing.
        /// </summary>
        public void decreaseDay(String shareware)
        {
            MyRegRecord record = getRecord(shareware);
            Date dd = MyUtilBase.getTodayNow();
            if (isActiveUnregistered(record) || getExpirationDate(record) != null)
            {
                // Both dates are cut to the date part, so any call on a new calendar day counts as
                // a new day.
                Date recordLastDate = MyUtilBase.cutAfterDateOnDateTime((Date)record.lastDate);
                Date cuttedDate = MyUtilBase.cutAfterDateOnDateTime(dd);
                if (!recordLastDate.equals(cuttedDate))
                {
                    if (record.days > 0)
                    {
                        // With decreaseOnlyOneDay one day is charged per new day; otherwise the
                        // day difference since lastDate is charged. Example: days 10, lastDate 3
                        // days ago, flag false gives 7; days 2 and the same gap gives 0 after
                        // clamping.
                        int niDecrease = 1;
                        if (!record.decreaseOnlyOneDay)
                        {
                            int lastDiffInDay = MyUtilBase.getDateDiffInDay((Date)record.lastDate, dd);
                            if (lastDiffInDay > 0)
                            {
                                niDecrease = lastDiffInDay;
                            }
                        }
                        record.days -= niDecrease;
                        if (record.days < 0)
                        {
                            record.days = 0;
                        }
                        record.lastDate = (DateTime?)dd;
                    }
                }
                else
                {
                    // On the same calendar day, a negative minute difference from lastDate to now
                    // also costs one day and moves lastDate to now.
                    if (MyUtilBase.getDateDiffInMinute((Date)record.lastDate, dd) < 0)
                    {
                        if (record.days > 0)
                        {
                            record.days--;
                            record.lastDate = (DateTime?)dd;
                        }
                    }
                }
                // lastDate and maxDate are only ever raised to now, never lowered.
                if (MyUtilBase.compare(dd, record.lastDate) > 0)
                {
                    record.lastDate = (DateTime?)dd;
                }
                if (MyUtilBase.compare(dd, record.maxDate) > 0)
                {
                    record.maxDate = (DateTime?)dd;
                }
                if (record.expirationDate != null)
                {
                    // An expiring registration ends when days reach 0 or today is past
                    // expirationDate. Ending it zeroes both day counts and clears the date, so
                    // isRegistered then depends on userEmail alone.
                    if (record.days == 0 || MyUtilBase.compare(MyUtilBase.getOnlyDate(dd), record.expirationDate) > 0)
                    {
                        record.startDays = 0;
                        record.days = 0; 
                        record.expirationDate = null;
                    }
                }

                // Re-fetches by name with create set, so the record modified above is the one that
                // gets stored.
                updateRecord(shareware);
            }
        }
        /// <summary>
        /// Counts uses only while the record is an active trial; other records are left unchanged.
        /// </summary>
        public void increaseCounter(String shareware)
        {
            MyRegRecord record = getRecord(shareware);
            if (isActiveUnregistered(record))
            {
                record.counter++;
                updateRecord(shareware);
            }
        }
        public void updateRecord(String shareware)
        {
            // Creates and maps an empty record when none exists, so any non-empty shareware
            // reaches the database.
            MyRegRecord record = getRecord(shareware, true);
            updateRecord(record);
        }
        /// <summary>
        /// Without sysDataDb nothing is stored, mapped or flagged.
        /// </summary>
        public void updateRecord(MyRegRecord record)
        {
            if (record == null)
            {
                return;
            }
            if (AppUtil.sysDataDb != null)
            {
                AppUtil.sysDataDb.setRegDetail(reg_id, record);
                recordHashMap.put(record.shareware, record);
                changed = true;
            }
        }
        public int size()
        {
            return recordHashMap.size();
        }
        public Boolean isExistShareware(String shareware)
        {
            if ((MyRegRecord)recordHashMap.get(shareware) == null)
            {
                return false;
            }
            return true;
        }
        public MyRegRecord getRecord(String shareware)
        {
            return getRecord(shareware, false);
        }
        /// <summary>
        /// Null or empty shareware returns null even when creation is requested. A record created
        /// here is only in the map until updateRecord stores it.
        /// </summary>
        public MyRegRecord getRecord(String shareware, Boolean createIfNotExist)
        {
            if (shareware == null || "".Equals(shareware))
            {
                return null;
            }
            MyRegRecord record = (MyRegRecord)recordHashMap.get(shareware);
            if (record == null & createIfNotExist)
            {
                record = new MyRegRecord(shareware);
                recordHashMap.put(shareware, record);
            }
            return record;
        }
        public Boolean isSuspended(String shareware)
        {
            MyRegRecord record = getRecord(shareware);
            return isSuspended(record);
        }
        public Boolean isSuspended(MyRegRecord record)
        {
            if (record == null)
            {
                return false;
            }
            return record.suspended;
        }
        public Boolean isActiveUnregisteredWithZeroDay(String shareware)
        {
            MyRegRecord record = getRecord(shareware);
            return isActiveUnregisteredWithZeroDay(record);
        }
        /// <summary>
        /// Same as isActiveUnregistered except days of 0 also counts, so an exhausted trial without
        /// registration returns true.
        /// </summary>
        public Boolean isActiveUnregisteredWithZeroDay(MyRegRecord record)
        {
            if (record == null)
            {
                return false;
            }
            if (!isSuspended(record) && "".Equals(record.userEmail) && record.days >= 0)
            {
                return true;
            }
            return false;
        }
        public Boolean isActiveUnregistered(String shareware)
        {
            MyRegRecord record = getRecord(shareware);
            return isActiveUnregistered(record);
        }
        /// <summary>
        /// Active trial: not suspended, no userEmail, and at least one day left.
        /// </summary>
        public Boolean isActiveUnregistered(MyRegRecord record)
        {
            if (record == null)
            {
                return false;
            }
            if (!isSuspended(record) && "".Equals(record.userEmail) && record.days > 0)
            {
                return true;
            }
            return false;
        }
        public Boolean isRegistered(String shareware)
        {
            MyRegRecord record = getRecord(shareware);
            return isRegistered(record);
        }
        /// <summary>
        /// A future expirationDate registers the record even when suspended; otherwise it needs a
        /// non-empty userEmail and no suspension.
        /// </summary>
        public Boolean isRegistered(MyRegRecord record)
        {
            if (record == null)
            {
                return false;
            }
            if (record.expirationDate != null && MyUtilBase.compare(MyUtilBase.getOnlyDate(MyUtilBase.getTodayNow()), record.expirationDate) < 0)
            {
                return true;
            }
            if (!isSuspended(record) && !"".Equals(record.userEmail))
            {
                return true;
            }
            return false;
        }
        public Boolean isAvailable(String shareware)
        {
            MyRegRecord record = getRecord(shareware);
            return isAvailable(record);
        }
        /// <summary>
        /// A missing record or one without shareware counts as available. Otherwise the record must
        /// be an active trial or registered.
        /// </summary>
        public Boolean isAvailable(MyRegRecord record)
        {
            if (record == null)
            {
                return true;
            }
            if (record.shareware == null || "".Equals(record.shareware))
            {
                return true;
            }
            if (isActiveUnregistered(record) || isRegistered(record))
            {
                return true;
            }
            return false;
        }
        public Date getExpirationDate(String shareware)
        {
            MyRegRecord record = getRecord(shareware);
            return getExpirationDate(record);
        }
        public Date getExpirationDate(MyRegRecord record)
        {
            if (record == null)
            {
                return null;
            }
            return (Date)record.expirationDate;
        }
    }
}
