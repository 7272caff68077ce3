/*
 * Assigns a learned word a box number from its displayed, known and checked dates and its check
 * count, then decides from elapsed minutes whether it may move up, and moves it up or down.
 * Word-code overloads load the word through AppUtil.sysDataDb.getLearnWords and read only row 0,
 * row overloads read the given row, and both end in the date overloads that do the arithmetic.
 * Column indexes are looked up once and cached in static fields shared by every overload. levelUp
 * checks the rules before moving a word, while levelUpForce and levelDown write the new state
 * without checking them.
 */
namespace TormeNia.Main
{
  public class MyKnownRules
  {
    /// <summary>
    /// Box numbers of the known box and the first checked box; getBoxNumber returns a literal 2 for
    /// known and 2 + checked_count for checked, so these must stay 2 and 3 for the comparisons
    /// below to match it.
    /// </summary>
    public static int knownBoxNumber = 2;
    public static int checkedBoxNumber = 3;

    /// <summary>
    /// Cached column indexes; -1 means they have not been looked up yet.
    /// </summary>
    private static int ndisplayed_datetime = -1;
    private static int nknown_datetime = -1;
    private static int nchecked_datetime = -1;
    private static int nchecked_count = -1;

    private static void initNCols(MyDataStore ds)
    {
      // Only the first call resolves the indexes, from whichever store it is given, and later
      // calls with any other store reuse them, so every store passed in must share the same column
      // layout.
      if (ndisplayed_datetime == -1)
      {
        ndisplayed_datetime = ds.getColumnNumber("displayed_datetime");
        nknown_datetime = ds.getColumnNumber("known_datetime");
        nchecked_datetime = ds.getColumnNumber("checked_datetime");
        nchecked_count = ds.getColumnNumber("checked_count");
      }
    }

    public static int getBoxNumber(string word_code)
    {
      MyDataStore ds = AppUtil.sysDataDb.getLearnWords(word_code);
      // A missing store or a word with no row gives box 0, the same as a word never displayed.
      if (ds == null)
        return 0;
      if (ds.getRowCount() == 0)
        return 0;

      initNCols(ds);
      Date displayed_datetime = MyUtilBase.getInstallDateTime(ds.getStringValueAt(0, ndisplayed_datetime));
      Date known_datetime = MyUtilBase.getInstallDateTime(ds.getStringValueAt(0, nknown_datetime));
      Date checked_datetime = MyUtilBase.getInstallDateTime(ds.getStringValueAt(0, nchecked_datetime));
      int checked_count = (int)ds.getIntegerValueAt(0, nchecked_count);
      return getBoxNumber(displayed_datetime, known_datetime, checked_datetime, checked_count);
    }

    public static int getBoxNumber(MyDataStore ds, int nRow)
    {
      initNCols(ds);
      Date displayed_datetime = MyUtilBase.getInstallDateTime(ds.getStringValueAt(nRow, ndisplayed_datetime));
      Date known_datetime = MyUtilBase.getInstallDateTime(ds.getStringValueAt(nRow, nknown_datetime));
      Date checked_datetime = MyUtilBase.getInstallDateTime(ds.getStringValueAt(nRow, nchecked_datetime));
      int checked_count = (int)ds.getIntegerValueAt(nRow, nchecked_count);
      return getBoxNumber(displayed_datetime, known_datetime, checked_datetime, checked_count);
    }

    public static int getBoxNumber(Date displayed_datetime, Date known_datetime, Date checked_datetime, int checked_count)
    {
      // The latest stage wins: a checked date beats a known date, which beats a displayed date.
      // With a checked date, checked_count 1 gives 3, the first checked box, and 4 gives 6; a
      // checked_count of 0 gives 2, the same as the known box.
      if (checked_datetime != null)
        return 2 + checked_count;
      else if (known_datetime != null)
        return 2;
      else if (displayed_datetime != null)
        return 1;
      else
        return 0;
    }

    public static bool canLevelUp(string word_code)
    {
      MyDataStore ds = AppUtil.sysDataDb.getLearnWords(word_code);
      // A missing store or no row means the word cannot level up; otherwise only row 0 is judged.
      if (ds == null)
        return false;
      if (ds.getRowCount() == 0)
        return false;

      return canLevelUp(ds, 0);
    }

    public static bool canLevelUp(MyDataStore ds, int nRow)
    {
      initNCols(ds);
      Date displayed_datetime = MyUtilBase.getInstallDateTime(ds.getStringValueAt(nRow, ndisplayed_datetime));
      Date known_datetime = MyUtilBase.getInstallDateTime(ds.getStringValueAt(nRow, nknown_datetime));
      Date checked_datetime = MyUtilBase.getInstallDateTime(ds.getStringValueAt(nRow, nchecked_datetime));
      int checked_count = (int)ds.getIntegerValueAt(nRow, nchecked_count);

      return canLevelUp(displayed_datetime, known_datetime, checked_datetime, checked_count);
    }

    public static bool canLevelUp(Date displayed_datetime, Date known_datetime, Date checked_datetime, int checked_count)
    {
      int boxNumber = getBoxNumber(displayed_datetime, known_datetime, checked_datetime, checked_count);
      Date todayNow = MyUtilBase.getTodayNow();
      MyUtilBase.getDateDiffInMinute(displayed_datetime, todayNow);
      long? known_diff_minutes = MyUtilBase.getDateDiffInMinute(known_datetime, todayNow);
      long? checked_diff_minutes = MyUtilBase.getDateDiffInMinute(checked_datetime, todayNow);

      // Boxes 0 and 1 level up at once. Box 2 needs the known date older than 480 minutes, and
      // boxes 3 and up need the checked date older than a threshold that grows with the box, boxes
      // 8 and beyond sharing 345600. A null date gives a null difference, and a lifted comparison
      // with null is false, so a missing date blocks leveling up. Example: box 4 checked 30000
      // minutes ago passes 28800 and returns true.
      if (boxNumber < knownBoxNumber) // old known box
      {
        return true;
      }
      else if (boxNumber == knownBoxNumber)
      {
        if (known_diff_minutes > 480) // 8 hours
          return true;
      }
      else if (boxNumber == checkedBoxNumber)
      {
        if (checked_diff_minutes > 12960) // 9 days
          return true;
      }
      else if (boxNumber == checkedBoxNumber + 1)
      {
        if (checked_diff_minutes > 28800) // 20 days
          return true;
      }
      else if (boxNumber == checkedBoxNumber + 2)
      {
        if (checked_diff_minutes > 43200) // 1 month
          return true;
      }
      else if (boxNumber == checkedBoxNumber + 3)
      {
        if (checked_diff_minutes > 86400) // 2 months
          return true;
      }
      else if (boxNumber == checkedBoxNumber + 4)
      {
        if (checked_diff_minutes > 172800) // 4 months
          return true;
      }
      else if (boxNumber >= checkedBoxNumber + 5)
      {
        if (checked_diff_minutes > 345600) // 8 months
          return true;
      }
      return false;
    }

    public static bool canLevelUpFromDisplayedDate(string word_code)
    {
      MyDataStore ds = AppUtil.sysDataDb.getLearnWords(word_code);
      if (ds == null)
        return false;
      if (ds.getRowCount() == 0)
        return false;

      return canLevelUpFromDisplayedDate(ds, 0);
    }

    public static bool canLevelUpFromDisplayedDate(MyDataStore ds, int nRow)
    {
      initNCols(ds);
      Date displayed_datetime = MyUtilBase.getInstallDateTime(ds.getStringValueAt(nRow, ndisplayed_datetime));
      Date known_datetime = MyUtilBase.getInstallDateTime(ds.getStringValueAt(nRow, nknown_datetime));
      Date checked_datetime = MyUtilBase.getInstallDateTime(ds.getStringValueAt(nRow, nchecked_datetime));
      int checked_count = (int)ds.getIntegerValueAt(nRow, nchecked_count);
      return canLevelUpFromDisplayedDate(displayed_datetime, known_datetime, checked_datetime, checked_count);
    }

    public static bool canLevelUpFromDisplayedDate(Date displayed_datetime, Date known_datetime, Date checked_datetime, int checked_count)
    {
      int boxNumber = getBoxNumber(displayed_datetime, known_datetime, checked_datetime, checked_count);

      Date todayNow = MyUtilBase.getTodayNow();
      long? d_minutes = MyUtilBase.getDateDiffInMinute(displayed_datetime, todayNow);

      // A minimum wait rather than a deadline: it returns false only while the displayed date is
      // too recent, so box 3 seen 300 minutes ago is under 360 and fails. Boxes 0 and 1 never
      // wait, and boxes 4 and up all wait 2880 minutes. A null displayed date makes d_minutes
      // null, every < comparison false, and the result true.
      if (boxNumber < knownBoxNumber) // old known box
      {
        // no waiting time
      }
      else if (boxNumber == knownBoxNumber)
      {
        if (d_minutes < 120) // 2 hours
          return false;
      }
      else if (boxNumber == checkedBoxNumber)
      {
        if (d_minutes < 6 * 60)
          return false;
      }
      else if (boxNumber == checkedBoxNumber + 1)
      {
        if (d_minutes < 48 * 60) // 2 days
          return false;
      }
      else if (boxNumber == checkedBoxNumber + 2)
      {
        if (d_minutes < 48 * 60) // 2 days
          return false;
      }
      else if (boxNumber == checkedBoxNumber + 3)
      {
        if (d_minutes < 48 * 60) // 2 days
          return false;
      }
      else if (boxNumber == checkedBoxNumber + 4)
      {
        if (d_minutes < 48 * 60) // 2 days
          return false;
      }
      else if (boxNumber >= checkedBoxNumber + 5)
      {
        if (d_minutes < 48 * 60) // 2 days
          return false;
      }

      return true;
    }

    public static bool canLevelUpMax(MyDataStore ds, int nRow)
    {
      initNCols(ds);
      Date displayed_datetime = MyUtilBase.getInstallDateTime(ds.getStringValueAt(nRow, ndisplayed_datetime));
      Date known_datetime = MyUtilBase.getInstallDateTime(ds.getStringValueAt(nRow, nknown_datetime));
      Date checked_datetime = MyUtilBase.getInstallDateTime(ds.getStringValueAt(nRow, nchecked_datetime));
      int checked_count = (int)ds.getIntegerValueAt(nRow, nchecked_count);

      return canLevelUpMax(displayed_datetime, known_datetime, checked_datetime, checked_count);
    }

    public static bool canLevelUpMax(Date displayed_datetime, Date known_datetime, Date checked_datetime, int checked_count)
    {
      int boxNumber = MyKnownRules.getBoxNumber(displayed_datetime, known_datetime, checked_datetime, checked_count);
      Date todayNow = MyUtilBase.getTodayNow();
      MyUtilBase.getDateDiffInMinute(displayed_datetime, todayNow);
      long? k_minutes = MyUtilBase.getDateDiffInMinute(known_datetime, todayNow);
      long? c_minutes = MyUtilBase.getDateDiffInMinute(checked_datetime, todayNow);

      // Same layout as canLevelUp with longer thresholds: box 2 needs 2880 minutes since known,
      // box 3 20160 and box 4 43200 since checked, then each box doubles up to 691200 for box 8
      // and beyond. Null dates again give false except in boxes 0 and 1.
      if (boxNumber < knownBoxNumber) // old known box
      {
        return true;
      }
      else if (boxNumber == knownBoxNumber)
      {
        if (k_minutes > 2880) // 2 days
          return true;
      }
      else if (boxNumber == checkedBoxNumber)
      {
        if (c_minutes > 20160)
          return true;
      }
      else if (boxNumber == checkedBoxNumber + 1)
      {
        if (c_minutes > 43200)
          return true;
      }
      else if (boxNumber == checkedBoxNumber + 2)
      {
        if (c_minutes > 86400)
          return true;
      }
      else if (boxNumber == checkedBoxNumber + 3)
      {
        if (c_minutes > 172800)
          return true;
      }
      else if (boxNumber == checkedBoxNumber + 4)
      {
        if (c_minutes > 345600)
          return true;
      }
      else if (boxNumber >= checkedBoxNumber + 5)
      {
        if (c_minutes > 691200)
          return true;
      }
      return false;
    }

    public static bool levelUp(string word_code, bool withCheckDiffFromDisplayed)
    {
      if (canLevelUp(word_code))
      {
        // Each rule check reloads the word by code, and levelUpForce loads it again to get the
        // box. With the flag false only canLevelUp must pass; with it true the displayed-date wait
        // must also have passed.
        if (!withCheckDiffFromDisplayed || (withCheckDiffFromDisplayed && canLevelUpFromDisplayedDate(word_code)))
          return levelUpForce(word_code);
      }
      return false;
    }

    public static bool levelUpForce(string word_code)
    {
      int boxNumber = getBoxNumber(word_code);
      // Below the known box one call passes true with null; from box 2 up that same call is
      // followed by a second passing null with true, and both paths return true.
      if (boxNumber < knownBoxNumber)
      {
        AppUtil.sysDataDb.setLearnWordKnownAndChecked(word_code, true, null);
        return true;
      }
      else if (boxNumber >= knownBoxNumber)
      {
        // also mark it checked
        AppUtil.sysDataDb.setLearnWordKnownAndChecked(word_code, true, null);
        AppUtil.sysDataDb.setLearnWordKnownAndChecked(word_code, null, true);
        return true;
      }
      else
        return false;
    }

    public static bool levelDown(string word_code)
    {
      int boxNumber = getBoxNumber(word_code);
      // Checks from the top: box 3 and above gets one call passing null with false, box 2 one
      // passing false with null, and boxes 0 and 1 return false without writing anything.
      if (boxNumber >= checkedBoxNumber)
      {
        AppUtil.sysDataDb.setLearnWordKnownAndChecked(word_code, null, false);
        return true;
      }
      else if (boxNumber == knownBoxNumber)
      {
        AppUtil.sysDataDb.setLearnWordKnownAndChecked(word_code, false, null);
        return true;
      }
      else
        return false;
    }
  }
}
