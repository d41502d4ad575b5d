/*
 * Keeps a list of remembered serial port settings, each with an optional label and a last-used
 * time. Find returns the first entry matching both port and baud, or null, and SortByAccessTime
 * orders entries newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WELLANO.GSatMicroToolkit
{
    [Serializable]
    public class UserSerialPorts : List<UserSerialPort>
    {
        public UserSerialPort Find(string port, int baud)
        {
            return this.FirstOrDefault(x => (x.Port == port) && (x.Baud == baud));
        }

        public void SortByAccessTime()
        {
            this.Sort((a, b) => b.LastAccess.CompareTo(a.LastAccess));
        }
    }

    [Serializable]
    public class UserSerialPort
    {
 
        private string _name;

        /// <summary>
        /// Each new entry is stamped with the current time.
        /// </summary>
        public UserSerialPort()
        {
            Access();
        }

        public string Port { get; set; }
        public int Baud { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                // A name equal to the current "Port @ Baud" text is stored as null, so Port and
                // Baud must already be set; for example, COM3, 9600 and "COM3 @ 9600" keep no
                // name.
                if (value == DefaultName())
                {
                    _name = null;
                    return;
                }
                   
                _name = value;
            }
        }

        public DateTime LastAccess { get; set; }
        public void Access()
        {
            LastAccess = DateTime.Now;
        }

       public override string ToString()
        {
            // With a name, the result reads "COM3 @ 9600 (Modem)".
            return string.IsNullOrEmpty(Name) ? DefaultName() : $"{Port} @ {Baud} ({Name})";
        }

       public string DefaultName()
       {
           return $"{Port} @ {Baud}";
       }
    }
}
