/*
 * Lets a running process check for a stop request, ask to stop, and report up to three messages
 * plus an optional object.
 */
using System;
using System.Windows; // Point
using System.Windows.Media; // Point

namespace TormeNia.Main {
  public interface MyStopInterface {
    bool isStoppedProcess();
    void stopTheProcess();
    void displayMessage(string message1, string message2 = null, string message3 = null, Object _object = null);    
  }
}
