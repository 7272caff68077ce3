/*
 * Wraps a System.Threading.Thread whose body is the subclass's run method; Start launches it and
 * setPriority forwards to the wrapped thread.
 */
using System.Threading;

namespace TormeNia.Main
{
  public abstract class Thread
  {
    private System.Threading.Thread m_thread;

    public static ThreadPriority MIN_PRIORITY;

    public Thread()
    {
      m_thread = new System.Threading.Thread(this.run);
    }

    public abstract void run();

    public void Start()
    {
      m_thread.Start();
    }

    public void setPriority(ThreadPriority priority)
    {
      m_thread.Priority = priority;
    }
  }

}
