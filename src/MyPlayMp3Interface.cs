/*
 * Hooks that a player's owner implements to handle next, start, stop and pause.
 */
using System.Windows;
using System.Windows.Controls;


namespace TormeNia.Main
{
    public interface MyPlayMp3Interface
    {
        void playNextPlus(MyPlayMp3 myPlayMp3);
        void startPlayPlus();
        void stopPlayPlus();
        void pausePlayPlus();
    }
}
