/*
 * Mutable record of one threat finding: a file name, an integer priority and a message. The
 * constructor sets all three, and the properties can replace them freely.
 */
using System;

namespace MEC.ExInfoStore
{
    internal class SAThreatReport
    {
        private String fileName;
        private int priority;
        private String message;

        /// <summary>
        /// Values are stored as given; priority has no range check.
        /// </summary>
        internal SAThreatReport(String fileName, int priority, String message)
        {
            this.fileName = fileName;
            this.priority = priority;
            this.message = message;
        }

        internal String Filename
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }

        internal int Priority
        {
            get
            {
                return priority;
            }
            set
            {
                priority = value;
            }
        }

        internal String Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }
    }
}
