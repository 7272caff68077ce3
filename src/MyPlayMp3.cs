/*
 * Plays sound byte arrays through a WPF MediaPlayer and speaks text with System.Speech, moving
 * through a queue of play operations. playMp3Bytes writes each new array to one of two alternating
 * files under the run path, and reuses a file when one of the last two arrays comes back. speakTTS
 * picks or loads a voice from two static cached synthesizers. When media ends (MediaEnded or
 * CheckMediaPlayerCompletedThread), speech ends (CheckTTSCompletedThread) or a wait elapses
 * (WaitAndPlayNextThread), control goes back through playNext to the MyPlayMp3Interface callback.
 * isStoppedPlaying is the shared gate: pausePlay and stopPlay set it and flag the helper threads,
 * so nothing moves on until a start method clears it.
 */
using System;
using System.Speech.Synthesis;
using System.Windows.Media;

namespace TormeNia.Main
{
public class MyPlayMp3
{
    /// <summary>
    /// Stays null if the constructor failed to create it; some methods check for null before use
    /// and others do not.
    /// </summary>
    public MediaPlayer mediaPlayer;
    /// <summary>
    /// Each cached synthesizer is paired with the language stored in cache1TTSLocale or
    /// cache2TTSLocale; being static, both are shared by every instance.
    /// </summary>
    private static SpeechSynthesizer cache1TTS, cache2TTS; // speech synth.
    /// <summary>
    /// The synthesizer chosen by the last initTTS call; CheckTTSCompletedThread polls this field,
    /// not a copy, so it follows any later switch.
    /// </summary>
    public static SpeechSynthesizer curTTS; // speech synth.
    private static string cache1TTSLocale, cache2TTSLocale;
    /// <summary>
    /// Set by pausePlay, stopPlay and cleared by the start methods; playNext and all three helper
    /// threads check it before going on, so setting it halts the chain.
    /// </summary>
    public bool isStoppedPlaying;
    /// <summary>
    /// True only when pausePlay actually paused running media; startOrPausePlay uses it to resume
    /// the media instead of moving to the next operation.
    /// </summary>
    public bool isPausedPlaying;
    public WaitAndPlayNextThread waitAndPlayNextThread;
    public CheckTTSCompletedThread checkTTSCompletedThread;
    public CheckMediaPlayerCompletedThread checkMediaPlayerCompletedThread;
    public const int toEndOfMp3 = 1800000000; // 30*60*1000*1000
    /// <summary>
    /// Queue of pending operations; the scans below treat byte[] items and strings starting with
    /// US_SPEAK, HU_SPEAK or WAIT as important, and the exact string STOP as a block marker.
    /// stopPlay empties it.
    /// </summary>
    public MyVector playOperationV = new MyVector(); // for playnext
    /// <summary>
    /// Set true by CheckMediaPlayerCompletedThread when it paused media before the real end;
    /// cleared by playMp3Bytes and stopPlay.
    /// </summary>
    public bool canContinueToEndOfMp3;
    public string lastMediaMp3File;
    /// <summary>
    /// -1 means no saved position; pausePlay, stopPlay and the end-check thread store
    /// getCurrentPosition here, and playMp3Bytes resets it.
    /// </summary>
    public int lastMediaPlayerPausedOrStoppedPosition = -1;
    private string testFileName1, testFileName2;
    public MyPlayMp3Interface myPlayMp3Interface;
    public static bool mDebugLog;
    /// <summary>
    /// The arrays last written to the first and second test file; playMp3Bytes compares them by
    /// reference, so an equal but separate array counts as new and is rewritten.
    /// </summary>
    private byte[] last1Mp3Bytes, last2Mp3Bytes;
    private long lastStopPlayTime;
    /// <summary>
    /// Which file slot was used last; the next new array goes into the other slot, so the two files
    /// alternate.
    /// </summary>
    private bool firstFileWasPlayed = true;
    /// <summary>
    /// Hooks MediaEnded so the end of each file leads to playNext; if the player cannot be created
    /// the error is shown and mediaPlayer stays null, and createTTS still runs.
    /// </summary>
    public MyPlayMp3(MyPlayMp3Interface myPlayMp3Interface, string testFileName1, string testFileName2)
    {
        this.myPlayMp3Interface = myPlayMp3Interface;
        this.testFileName1 = testFileName1;
        this.testFileName2 = testFileName2;
        try
        {
            mediaPlayer = new MediaPlayer();
            mediaPlayer.MediaEnded += new EventHandler(mediaPlayer_MediaEnded);
        }
        catch (Exception e)
        {
            MyUtil.msgError(e);
        }
        createTTS();
    }

    /// <summary>
    /// Creates each missing cached synthesizer in its own try, so a failure on one does not stop
    /// the other; repeat calls keep the existing ones.
    /// </summary>
    public static void createTTS()
    {
        try
        {
            if (cache1TTS == null)
            {
                cache1TTS = new SpeechSynthesizer();
            }
        }
        catch (Exception e)
        {
            MyUtil.msgError(e);
        }
        try
        {
            if (cache2TTS == null)
            {
                cache2TTS = new SpeechSynthesizer();
            }
        }
        catch (Exception e)
        {
            MyUtil.msgError(e);
        }
    }

    /// <summary>
    /// A null array returns at once without touching current playback. Otherwise it stops and
    /// closes any playing media and cancels the end-check thread, then chooses a file slot, writes
    /// the bytes only when needed, and opens and starts that file.
    /// </summary>
    public void playMp3Bytes(byte[] soundByteArray)
    {
        try
        {
            if (soundByteArray == null)
            {
                return;
            }
            if (mediaPlayer != null && mediaPlayer.isPlaying())
            {
                mediaPlayer.stop();
                mediaPlayer.Close();
            }
            canContinueToEndOfMp3 = false;
            lastMediaPlayerPausedOrStoppedPosition = -1;
            if (checkMediaPlayerCompletedThread != null)
            {
                // Flagging and dropping the old end-check thread keeps it from calling playNext
                // for the sound being replaced.
                checkMediaPlayerCompletedThread.stopThread = true;
                checkMediaPlayerCompletedThread = null;
            }
            string fileNameIn = MyDbUtil.getRunPath() + File.separator + testFileName1;
            string fileName2 = MyDbUtil.getRunPath() + File.separator + testFileName2;
            bool writeIntoFile = true;
            // Reference comparison only: the same array object must be passed again for its file
            // to be reused.
            bool is1Mp3 = last1Mp3Bytes != null && last1Mp3Bytes == soundByteArray;
            bool is2Mp3 = last2Mp3Bytes != null && last2Mp3Bytes == soundByteArray;
            File file1 = new File(fileNameIn);
            File file2 = new File(fileName2);
            // Example, starting with firstFileWasPlayed true: array A goes to the final branch
            // (slot 2, last2Mp3Bytes = A), B then takes the third branch (slot 1), and A again
            // matches is2Mp3 and plays the second file without writing. If that file was deleted,
            // A falls through to the alternation and is rewritten.
            if (is1Mp3 && file1.exists())
            {
                firstFileWasPlayed = true;
                writeIntoFile = false;
            }
            else if (is2Mp3 && file2.exists())
            {
                firstFileWasPlayed = false;
                writeIntoFile = false;
                fileNameIn = fileName2;
            }
            else if (!firstFileWasPlayed)
            {
                firstFileWasPlayed = true;
                last1Mp3Bytes = soundByteArray;
            }
            else
            {
                firstFileWasPlayed = false;
                last2Mp3Bytes = soundByteArray;
                fileNameIn = fileName2;
            }
            // A failed write is reported but the method still goes on to open the file name.
            if (writeIntoFile)
            {
                try
                {
                    System.IO.File.WriteAllBytes(fileNameIn, soundByteArray);
                }
                catch (Exception e)
                {
                    MyUtil.msgError(e);
                }
            }
            try
            {
                
                if (writeIntoFile)
                {
                	// ez azokhoz kell hogy mindenkeppen elso helyrol induljon
                	mediaPlayer.Position = TimeSpan.Zero;
                }
            }
            catch (Exception e)
            {
            }
            // Opens the chosen file by absolute path, whether it was just written or reused.
            mediaPlayer.Open(new Uri(fileNameIn));
            mediaPlayer.start();
        }
        catch (Exception e)
        {
            MyUtil.msgError(e);
        }
    }

    /// <summary>
    /// Closes the player and clears the pause flag before moving on; playNext does nothing if
    /// playback was stopped meanwhile.
    /// </summary>
    private void mediaPlayer_MediaEnded(object sender, EventArgs e)
    {
        MyUtil.println("A lejatszas veget ert. " + mediaPlayer.Source);
        mediaPlayer.Stop();
        mediaPlayer.Close();
		isPausedPlaying = false;
        playNext();
    }

    /// <summary>
    /// Removes both slot files and ignores any error; afterwards the remembered arrays no longer
    /// match an existing file, so they are written again when played.
    /// </summary>
    public void deleteTestFiles()
    {
        try
        {
            File file1 = new File(MyDbUtil.getRunPath() + File.separator + testFileName1);
            if (file1.exists())
            {
                file1.delete();
            }
            file1 = new File(MyDbUtil.getRunPath() + File.separator + testFileName2);
            if (file1.exists())
            {
                file1.delete();
            }
        }
        catch (Exception e)
        {
        }
    }

    /**
     * in * and others * removal
     * @param text
     * @return
     */
    public static string getTextForTTS(string text)
    {
        // * jelek torlese
        text = MyUtilBase.replaceAll(text, "*", "");
        // az itt: elotagot levagjuk mielott hasznalnank
        if (MyExtensions.startsWith(text, "itt:"))
        {
            text = MyExtensions.trim(MyExtensions.substring(text, MyExtensions.length("itt:")));
        }
        // Each pass removes at most one " (...)", one "{...}" and one "[...]" group, and repeats
        // while any was removed. A group is kept if its opening mark sits at index 2 or lower or
        // has no closing mark. Example: "dog (noun) [x]" becomes "dog [x]", then "dog  ", and
        // finally "dog" after the trim.
        bool amegvolt = false;
        do
        {
            amegvolt = false;
            if (MyExtensions.length(text) > 3)
            {
                // torlom a " (" es ")" kozotti reszt
                int left1 = MyExtensions.indexOf(text, " (");
                if (left1 > 2)
                {
                    int right = MyExtensions.indexOf(text, ")", left1);
                    if (right > 2)
                    {
                        text = MyExtensions.substring(text, 0, left1) + " " + MyExtensions.substring(text, right + 1);
                        text = MyUtilBase.replaceAll(text, "  ", " ");
                        amegvolt = true;
                    }
                }
            }
            if (MyExtensions.length(text) > 3)
            {
                int left3 = MyExtensions.indexOf(text, "{");
                if (left3 > 2)
                {
                    int right = MyExtensions.indexOf(text, "}", left3);
                    if (right > 2)
                    {
                        text = MyExtensions.substring(text, 0, left3) + " " + MyExtensions.substring(text, right + 1);
                        text = MyUtilBase.replaceAll(text, "  ", " ");
                        amegvolt = true;
                    }
                }
            }
            if (MyExtensions.length(text) > 3)
            {
                int left2 = MyExtensions.indexOf(text, "[");
                if (left2 > 2)
                {
                    int right = MyExtensions.indexOf(text, "]", left2);
                    if (right > 2)
                    {
                        text = MyExtensions.substring(text, 0, left2) + " " + MyExtensions.substring(text, right + 1);
                        amegvolt = true;
                    }
                }
            }
        } while (amegvolt);
        // No-break spaces become plain spaces and each slash becomes a comma separator; the last
        // double-space collapse also covers gaps left by the "[" branch.
        text = MyUtilBase.replaceAll(text, "\xa0", " "); // 160, 0xa0 masik space
        text = MyUtilBase.replaceAll(text, "/", ", ");
        text = MyUtilBase.replaceAll(text, "  ", " ");
        text = MyExtensions.trim(text);
        return text;
    }

    /// <summary>
    /// Returns false for an empty language. For "US" in any case it takes the first available of
    /// US, UK and EN, keeping the input if none is. A language already held by either cache is
    /// reused with no voice change; otherwise slot 1 is filled if never set, else slot 2. Example:
    /// HU, then US, then DE leaves slot 1 as HU while slot 2 goes from US to DE.
    /// </summary>
    public bool initTTS(string sourceLang, bool withErrorMsg)
    {
        if (MyUtilBase.isEmpty(sourceLang))
        {
            return false;
        }
        // repair/fix problems
        string workLang = sourceLang;
        if (MyExtensions.equalsIgnoreCase("US", sourceLang))
        {
            if (cache1TTS.isLanguageAvailable("US"))
            {
                workLang = "US";
            }
            else if (cache1TTS.isLanguageAvailable("UK"))
            {
                workLang = "UK";
            }
            else if (cache1TTS.isLanguageAvailable("EN"))
            {
                workLang = "EN";
            }
        }
        if (!MyUtilBase.isEmpty(cache1TTSLocale) && MyExtensions.equals(cache1TTSLocale, workLang))
        {
            curTTS = cache1TTS;
            return true;
        }
        if (!MyUtilBase.isEmpty(cache2TTSLocale) && MyExtensions.equals(cache2TTSLocale, workLang))
        {
            curTTS = cache2TTS;
            return true;
        }
        int cacheNum;
        if (cache1TTSLocale == null)
        {
            cacheNum = 1;
            curTTS = cache1TTS;
        }
        else
        {
            cacheNum = 2;
            curTTS = cache2TTS;
        }
        string ttsName = MyExtensions.getTTSNameForLanguage(curTTS, workLang);
        if (ttsName == null)
        {
            if (withErrorMsg)
            {
                string name = workLang;
                string msg = MyUtil.fordit("Language_data_is_missing_or_the_language_is_not_supported") + "<br>";
                msg += "" + MyUtil.fordit("Language") + ": " + name + "<br><br>";
                msg += "(" + MyUtil.fordit("Speech_generator") + ")<br><br><br>";
                MyUtil.myToast(MyUtilBase.htmlToPlain(msg));
            }
            return false;
        }
        // The language is recorded for the slot only after a voice name was found and selected, so
        // a failed lookup leaves that slot's recorded language unchanged.
        curTTS.SelectVoice(ttsName);
        if (cacheNum == 1)
        {
            cache1TTSLocale = workLang;
        }
        else
        {
            cache2TTSLocale = workLang;
        }
        return true;
    }

    public bool speakTTS(string sourceLang, string toSpeakStr, bool withErrorMsg)
    {
        return speakTTS(sourceLang, toSpeakStr, withErrorMsg, true);
    }

    /// <summary>
    /// Fails if the language is empty or no voice can be set; HTML is turned into plain text only
    /// when a "&lt;" is present. Speech runs asynchronously, and the started
    /// CheckTTSCompletedThread calls playNext when it ends.
    /// </summary>
    public bool speakTTS(string sourceLang, string toSpeakStr, bool withErrorMsg, bool withUID)
    {
        if (MyUtilBase.isEmpty(sourceLang))
        {
            return false;
        }
        if (!initTTS(sourceLang, withErrorMsg))
        {
            return false;
        }
        if (MyExtensions.indexOf(toSpeakStr, "<") != -1)
        {
            // the speech cannot handle html commands
            toSpeakStr = MyUtilBase.htmlToPlain(toSpeakStr);
        }
        curTTS.SpeakAsync(toSpeakStr);
        checkTTSCompletedThread = new CheckTTSCompletedThread(this);
        checkTTSCompletedThread.start();
        return true;
    }

    /// <summary>
    /// The single point where finished sounds, speech and waits pass control to the interface; it
    /// does nothing while stopped.
    /// </summary>
    public void playNext()
    {
        if (isStoppedPlaying)
        {
            return;
        }
        if (myPlayMp3Interface != null)
        {
            myPlayMp3Interface.playNextPlus(this);
        }
    }

    /// <summary>
    /// Cancels the wait and speech-check threads and stops speech outright, while media is only
    /// paused and its position saved. The media end-check thread is not flagged: its loop ends once
    /// the player is paused, and isStoppedPlaying keeps it from calling playNext.
    /// </summary>
    public void pausePlay()
    {
        if (waitAndPlayNextThread != null)
        {
            waitAndPlayNextThread.stopThread = true;
            waitAndPlayNextThread = null;
        }
        if (checkTTSCompletedThread != null)
        {
            checkTTSCompletedThread.stopThread = true;
            checkTTSCompletedThread = null;
        }
        isStoppedPlaying = true;
        isPausedPlaying = false;
        if (myPlayMp3Interface != null)
        {
            myPlayMp3Interface.pausePlayPlus();
        }
        try
        {
            if (curTTS != null && curTTS.isSpeaking())
            {
                curTTS.stop();
            }
        }
        catch (Exception e)
        {
        }
        // isPausedPlaying becomes true only here, so a pause during speech or a wait leaves
        // nothing to resume and the next start moves on via playNext.
        if (mediaPlayer.isPlaying())
        {
            isPausedPlaying = true;
            lastMediaPlayerPausedOrStoppedPosition = mediaPlayer.getCurrentPosition();
            mediaPlayer.pause();
        }
    }

    /**
     * below function stops mediaplayer and speech text-to-speech sound
     */
    public void stopPlay()
    {
        // Unlike pausePlay, this also cancels the media end-check thread, clears
        // canContinueToEndOfMp3 and empties the operation queue.
        if (waitAndPlayNextThread != null)
        {
            waitAndPlayNextThread.stopThread = true;
            waitAndPlayNextThread = null;
        }
        if (checkTTSCompletedThread != null)
        {
            checkTTSCompletedThread.stopThread = true;
            checkTTSCompletedThread = null;
        }
        if (checkMediaPlayerCompletedThread != null)
        {
            checkMediaPlayerCompletedThread.stopThread = true;
            checkMediaPlayerCompletedThread = null;
        }
        isStoppedPlaying = true;
        isPausedPlaying = false;
        if (myPlayMp3Interface != null)
        {
            myPlayMp3Interface.stopPlayPlus();
        }
        lastStopPlayTime = MySystem.currentTimeMillis();
        try
        {
            if (curTTS != null && curTTS.isSpeaking())
            {
                curTTS.stop();
            }
        }
        catch (Exception e)
        {
        }
        canContinueToEndOfMp3 = false;
        if (mediaPlayer != null && mediaPlayer.isPlaying())
        {
            lastMediaPlayerPausedOrStoppedPosition = mediaPlayer.getCurrentPosition();
            mediaPlayer.stop();
            // The player is closed as well as stopped, so the next Open starts from a fresh state.
            mediaPlayer.Close(); // play another audio segments so close, otherwise no sound
        }
        // With the queue emptied, a later start carries no operations left over from before the
        // stop.
        playOperationV.removeAllElements();
    }

    /// <summary>
    /// Resumes paused media from where it stopped; speech stopped by pausePlay is not resumed.
    /// </summary>
    public void startPausedPlay()
    {
        isStoppedPlaying = false;
        isPausedPlaying = false;
        if (myPlayMp3Interface != null)
        {
            myPlayMp3Interface.startPlayPlus();
        }
        // The start callback runs first, and playback stays stopped if isStoppedPlaying was set
        // again by then.
        if (isStoppedPlaying)
        {
            return;
        }
        mediaPlayer.start();
    }

    /**
     * ez akkor van ha a start gombra nyom a user
     */
    public void startAndPlayNext()
    {
        isStoppedPlaying = false;
        isPausedPlaying = false;
        if (myPlayMp3Interface != null)
        {
            myPlayMp3Interface.startPlayPlus();
        }
        if (isStoppedPlaying)
        {
            return;
        }
        // Runs playNext directly when already on the main thread, otherwise posts it there, and
        // errors from the posted call are reported.
        if (MyUtil.isInMainThread())
        {
            playNext();
        }
        else
        {
            MyUtil.post(delegate()
            {
                try
                {
                    this.playNext();
                }
                catch (Exception e)
                {
                    MyUtil.msgError(e);
                }
            });
        }
    }

    /// <summary>
    /// One button toggle: pause when anything counts as playing, resume paused media, otherwise
    /// start the next operation. Since isPlaying counts a pending wait, pressing during a WAIT
    /// pauses by cancelling it.
    /// </summary>
    public void startOrPausePlay()
    {
        if (isPlaying())
        {
            pausePlay();
        }
        else if (isPausedPlaying)
        {
            startPausedPlay();
        }
        else
        {
            startAndPlayNext();
        }
    }

    /// <summary>
    /// Counts as playing while a wait thread exists, while speech runs or its check thread exists,
    /// and otherwise reports the media player's state. Errors from the speech query are ignored and
    /// fall through to the media check.
    /// </summary>
    public bool isPlaying()
    {
        if (waitAndPlayNextThread != null)
        {
            return true;
        }
        try
        {
            if (curTTS != null && curTTS.isSpeaking() || checkTTSCompletedThread != null)
            {
                return true;
            }
        }
        catch (Exception e)
        {
        }
    	if (mediaPlayer != null)
    	{
    	    return mediaPlayer.isPlaying();
    	}
    	return false;
    }

    /// <summary>
    /// Inserts in reverse at index 0 so opV keeps its order in front of the queue. Example: queue
    /// [X] with opV [A, B] gives [B, X] and then [A, B, X].
    /// </summary>
    public void addOperationVAtStart(MyVector opV)
    {
        if (opV != null)
        {
            for (int i = opV.size() - 1; i >= 0; i--)
            {
                object o = opV.get(i);
                playOperationV.insertElementAt(o, 0);
            }
        }
    }

    public void addOperationVAtStartAndPause(MyVector opV)
    {
        addOperationVAtStartAndPause(opV, true);
    }

    /// <summary>
    /// First removes everything up to and including a STOP marker, pauses, and clears
    /// isStoppedPlaying so a later playNext is not blocked. It then puts STOP (if withStop) and opV
    /// in front. Example: [A, STOP, X] with opV [B] becomes [X], then [STOP, X], then [B, STOP, X].
    /// </summary>
    public void addOperationVAtStartAndPause(MyVector opV, bool withStop)
    {
        for (int i = 0; i < playOperationV.size(); i++)
        {
            object o = playOperationV.get(i);
            if (MyExtensions.equals("STOP", o))
            {
                for (int j = 0; j <= i; j++)
                {
                    playOperationV.removeAt(0);
                }
            }
        }
        pausePlay();
        isStoppedPlaying = false;
        if (withStop)
        {
            playOperationV.insertElementAt("STOP", 0);
        }
        if (opV != null)
        {
            for (int i = opV.size() - 1; i >= 0; i--)
            {
                object o = opV.get(i);
                playOperationV.insertElementAt(o, 0);
            }
        }
    }

    public bool isFirstImportantOperationWait()
    {
        return isFirstImportantOperationWait(playOperationV);
    }

    /// <summary>
    /// Scans from the front to the first byte[] or string starting with US_SPEAK, HU_SPEAK or WAIT,
    /// and returns true only if that item is a WAIT. With no such item the last element is tested,
    /// and it cannot be a WAIT, so the result is false. Example: [STOP, WAIT500, bytes] gives true
    /// and [bytes, WAIT] gives false.
    /// </summary>
    public static bool isFirstImportantOperationWait(MyVector playOperationV)
    {
        if (playOperationV.size() == 0)
        {
            return false;
        }
        object important = null;
        for (int i = 0; i < playOperationV.size(); i++)
        {
            important = playOperationV.get(i);
            if (important is byte[])
            {
                break;
            }
            if (important is string)
            {
                string istring = (string)important;
                if (MyExtensions.startsWith(istring, "US_SPEAK") || MyExtensions.startsWith(istring, "HU_SPEAK")
                    || MyExtensions.startsWith(istring, "WAIT"))
                {
                    break;
                }
            }
        }
        if ((important is string) && MyExtensions.startsWith((string)important, "WAIT"))
        {
            return true;
        }
        return false;
    }

    public bool isLastImportantOperationWait()
    {
        return isLastImportantOperationWait(playOperationV);
    }

    /// <summary>
    /// Same test as the forward version but scanning from the end, so [bytes, WAIT] gives true.
    /// </summary>
    public static bool isLastImportantOperationWait(MyVector playOperationV)
    {
        if (playOperationV.size() == 0)
        {
            return false;
        }
        object important = null;
        for (int i = playOperationV.size() - 1; i >= 0; i--)
        {
            important = playOperationV.get(i);
            if (important is byte[])
            {
                break;
            }
            if (important is string)
            {
                string istring = (string)important;
                if (MyExtensions.startsWith(istring, "US_SPEAK") || MyExtensions.startsWith(istring, "HU_SPEAK")
                    || MyExtensions.startsWith(istring, "WAIT"))
                {
                    break;
                }
            }
        }
        if ((important is string) && MyExtensions.startsWith((string)important, "WAIT"))
        {
            return true;
        }
        return false;
    }

    public void deleteWaitsBeforeTTS()
    {
    }

    /// <summary>
    /// Splits milliseconds into hours, minutes, seconds and a remainder, with the hours part shown
    /// only when above zero. Example: 3723456 gives "01:02:03.456" with milliseconds, and 65000
    /// gives "01:05" without them.
    /// </summary>
    public static string getTimeStr(int millisec, bool withMilliSec)
    {
        long millisec2 = millisec;
        int hours = (int)(millisec2 / 1000L / 60L / 60L);
        millisec2 -= hours * 1000 * 60 * 60;
        int mins = (int)(millisec2 / 1000L / 60L);
        millisec2 -= mins * 1000 * 60;
        int sec = (int)(millisec2 / 1000L);
        millisec2 -= sec * 1000;
        string res = "";
        if (hours > 0)
        {
            res += MyUtilBase.strZero(hours, 2) + ":";
        }
        res += MyUtilBase.strZero(mins, 2) + ":" + MyUtilBase.strZero(sec, 2);
        if (withMilliSec)
        {
        	res += "." + MyUtilBase.strZero(millisec2, 3);
        }
        return res;
    }

    /// <summary>
    /// Only builds the thread; the caller must start it and store it in waitAndPlayNextThread for
    /// isPlaying and the stop methods to see it.
    /// </summary>
    public WaitAndPlayNextThread getWaitAndPlayNextThread(int waitMillis)
    {
        return new WaitAndPlayNextThread(this, waitMillis);
    }

    /// <summary>
    /// Sleeps in steps of up to 200 and checks stopThread between steps, so a cancel takes effect
    /// within one step. Example: 450 sleeps 200, 200 and then 50. A value of 0 finishes at once.
    /// After the wait it posts playNext to the main thread.
    /// </summary>
    public class WaitAndPlayNextThread : Thread
    {
        public bool stopThread;
        public int waitMillis;
        private MyPlayMp3 myPlayMp3;

        public WaitAndPlayNextThread(MyPlayMp3 myPlayMp3, int waitMillis)
        {
            this.waitMillis = waitMillis;
            this.myPlayMp3 = myPlayMp3;
        }

        public override void run()
        {
            try
            {
                while (!stopThread)
                {
                    int diff = 200;
                    if (waitMillis - diff < 0)
                    {
                        diff = waitMillis;
                    }
                    waitMillis -= diff;
                    if (diff > 0)
                    {
                        System.Threading.Thread.Sleep(diff);
                    }
                    if (waitMillis <= 0)
                    {
                        break;
                    }
                }
                if (!stopThread)
                {
                    // The owner's reference is cleared before posting so isPlaying stops counting
                    // this wait.
                    myPlayMp3.waitAndPlayNextThread = null;
                    if (!myPlayMp3.isStoppedPlaying)
                    {
		                MyUtil.post(delegate()
		                {
		                    try
		                    {
		                        // Checked again on the main thread because a pause or stop can
		                        // happen between posting and running.
		                        if (!stopThread && !myPlayMp3.isStoppedPlaying)
		                        {
		                            // ez kell hogy barhonnan hivjam le, a function-t
		                            myPlayMp3.playNext();
		                        }
		                    }
		                    catch (Exception e)
		                    {
		                        MyUtil.msgError(e);
		                    }
		                });
                    }
                }
            }
            catch (Exception e)
            {
                MyUtil.msgError(e);
            }
        }
    }

    /// <summary>
    /// The first phase waits about 2.1 s at most for playback to begin. The second polls every 100
    /// ms and pauses once the position reaches millisec_end, in the same units as
    /// getCurrentPosition. When playback is no longer running, by pause or natural end, it posts
    /// playNext unless stopped. If playback never began, the second phase exits at once and
    /// playNext is still posted.
    /// </summary>
    public class CheckMediaPlayerCompletedThread : Thread
    {
        public bool stopThread;
        private MyPlayMp3 myPlayMp3;
        public int millisec_end;
        public CheckMediaPlayerCompletedThread(MyPlayMp3 myPlayMp3, int millisec_end)
        {
            this.millisec_end = millisec_end;
            this.myPlayMp3 = myPlayMp3;
        }

        public override void run()
        {
            try
            {
                int sleepedTime = 0;
                while (!stopThread)
                {
                    if (myPlayMp3.mediaPlayer.isPlaying())
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                    sleepedTime += 100;
                    if (sleepedTime > 2000)
                    {
                        // if during 2 secs not begins a play then sure that will never begins this go away
                        break;
                    }
                }
                while (!stopThread)
                {
                    if (!myPlayMp3.mediaPlayer.isPlaying())
                    {
                        break;
                    }
                    if (myPlayMp3.mediaPlayer.getCurrentPosition() >= millisec_end)
                    {
                        myPlayMp3.mediaPlayer.pause();
                        myPlayMp3.lastMediaPlayerPausedOrStoppedPosition = myPlayMp3.mediaPlayer.getCurrentPosition();
                        myPlayMp3.canContinueToEndOfMp3 = true;
                        // Reaching the end mark within 200 of the duration counts as finished.
                        // Example: duration 10000 and end mark 9900 gives 9800 < 9900, so
                        // canContinueToEndOfMp3 goes back to false.
                        if (myPlayMp3.mediaPlayer.getDuration() - 200 < myPlayMp3.mediaPlayer.getCurrentPosition())
                        {
                            myPlayMp3.canContinueToEndOfMp3 = false;
                        }
                    }
                    System.Threading.Thread.Sleep(100);
                }
                // When cancelled through stopThread, nothing is posted and the owner's reference
                // is left to the code that cancelled it.
                if (!stopThread)
                {
                    myPlayMp3.checkMediaPlayerCompletedThread = null;
                    if (!myPlayMp3.isStoppedPlaying)
                    {
                        if (!stopThread && !myPlayMp3.isStoppedPlaying)
                        {
			                MyUtil.post(delegate()
			                {
			                    try
			                    {
		                            if (!stopThread && !myPlayMp3.isStoppedPlaying)
		                            {
			                            // ez kell hogy barhonnan hivjam le, a function-t
			                            myPlayMp3.playNext();
		                            }
			                    }
			                    catch (Exception e)
			                    {
			                        MyUtil.msgError(e);
			                    }
			                });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyUtil.msgError(e);
            }
        }
    }

    /// <summary>
    /// Mirrors the media check for speech: it waits up to about 2.1 s for the static curTTS to
    /// start speaking, then polls every 100 ms until it stops, and posts playNext unless cancelled
    /// or stopped.
    /// </summary>
    public class CheckTTSCompletedThread : Thread
    {
        public bool stopThread;
        private MyPlayMp3 myPlayMp3;
        public CheckTTSCompletedThread(MyPlayMp3 myPlayMp3)
        {
            this.myPlayMp3 = myPlayMp3;
        }

        public override void run()
        {
            try
            {
                int sleepedTime = 0;
                while (!stopThread)
                {
                    if (curTTS.isSpeaking())
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                    sleepedTime += 100;
                    if (sleepedTime > 2000)
                    {
                        // if during 2 secs not begins a play then sure that will never begins this go away
                        break;
                    }
                }
                while (!stopThread)
                {
                    if (!curTTS.isSpeaking())
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }
                // The owner's reference is cleared here, before posting, so isPlaying no longer
                // counts speech as running.
                if (!stopThread)
                {
                    myPlayMp3.checkTTSCompletedThread = null;
                    if (!myPlayMp3.isStoppedPlaying)
                    {
                        if (!stopThread && !myPlayMp3.isStoppedPlaying)
                        {
		                    MyUtil.post(delegate()
		                    {
		                        try
		                        {
	                                if (!stopThread && !myPlayMp3.isStoppedPlaying)
	                                {
		                                // ez kell hogy barhonnan hivjam le, a function-t
		                                myPlayMp3.playNext();
	                                }
		                        }
		                        catch (Exception e)
		                        {
		                            MyUtil.msgError(e);
		                        }
		                    });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyUtil.msgError(e);
            }
        }
    }

}
}
