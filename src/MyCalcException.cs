using System;

namespace TormeNia.Main

{
    /// <summary>

    /// My Calc Exception class

    /// </summary>

    public class MyCalcException : ArgumentException
    {

        /// <summary>

        /// My Calc Exception

        /// </summary>

        public MyCalcException() : base() {
        }

        /// <summary>

        /// My Calc Exception

        /// </summary>

        /// <param name="message">メッセージ</param>

        public MyCalcException(string message) : base(message) {
        }

        /// <summary>

        /// My Calc Exception

        /// </summary>

        /// <param name="message">メッセージ</param>

        /// <param name="inner">inner exception</param>

        public MyCalcException(string message, Exception inner) : base(message, inner) {
        }

    }

}
