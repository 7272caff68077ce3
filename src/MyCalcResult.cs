using System;
using System.Windows;

using System.Windows.Controls;






using System.Collections.Concurrent;





using System.Security.Cryptography;

using System.Speech.Synthesis;

namespace TormeNia.Main
{
    /// <summary>

    /// myのCalcResult

    /// </summary>

    public class MyCalcResult

    {

        /// <summary>

        /// newNumber

        /// </summary>

        public double newNumber;

        /// <summary>

        /// newNumberIsNull

        /// </summary>

        public bool newNumberIsNull = false;

        /// <summary>

        /// newBoolean

        /// </summary>

        public bool newBoolean;

        /// <summary>

        /// newBooleanIsNull

        /// </summary>

        public bool newBooleanIsNull = false;

        /// <summary>

        /// newDate

        /// </summary>

        public DateTime newDate;

        /// <summary>

        /// newTimestamp

        /// </summary>

        public TimeSpan? newTimestamp;

        /// <summary>

        /// newHashSet

        /// </summary>

        public MyHashSet<object> newHashSet;

        /// <summary>

        /// newHashMap

        /// </summary>

        public MyHashMap<object, object> newHashMap;

        /// <summary>

        /// resultIsString

        /// </summary>

        public bool resultIsString;

        /// <summary>

        /// resultIsDate

        /// </summary>

        public bool resultIsDate;

        /// <summary>

        /// resultIsTimestamp

        /// </summary>

        public bool resultIsTimestamp;

        /// <summary>

        /// resultIsBoolean

        /// </summary>

        public bool resultIsBoolean;

        /// <summary>

        /// resultIsHashSet

        /// </summary>

        public bool resultIsHashSet;

        /// <summary>

        /// resultIsHashMap

        /// </summary>

        public bool resultIsHashMap;

        /// <summary>

        /// known

        /// </summary>

        public bool known;

        /// <summary>

        /// newString

        /// </summary>

        public string newString = "";


        /// <summary>

        /// MyCalcResult

        /// </summary>

        public MyCalcResult()

        {

        }

    }

}
