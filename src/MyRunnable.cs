/*
 * Keeps a stop flag that stopTheProcess sets and isStoppedProcess reports, while displayMessage
 * stores its three messages and object in fields instead of showing them.
 */
using System;

namespace TormeNia.Main
{
	public class MyRunnable: MyStopInterface
	{
		public bool isStoppedAttr;
		public string message1;
		public string message2;
		public string message3;
		public object obj;
		public Action runnable;

		public MyRunnable()
		{
		}
		public void runWithParameter(object param1, object param2)
		{
		}
		public bool isStoppedProcess()
		{
			return this.isStoppedAttr;
		}
		public void stopTheProcess()
		{
			this.isStoppedAttr = true;
		}
		public void displayMessage(string message1, string message2, string message3, object obj)
		{
			this.message1 = message1;
			this.message2 = message2;
			this.message3 = message3;
			this.obj = obj;
		}
	}
}
