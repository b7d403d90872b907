/*
 * Writes messages to the program's shared log with the current short date and time in front.
 * Exceptions are first turned into text by that log, then go through the same stamped path.
 */
using System;

namespace PlaceBlockGroup
{
    public class LogMessage : IMessageGenerator
    {
        public LogMessage()
        {

        }
        #region IMessageGenerator Members

        public void SendMessage(string message)
        {
            Program.log.WriteLine(DateTime.Now.ToShortDateString() + ", " + DateTime.Now.ToShortTimeString() + ": " + message);
        }

        public void SendExceptionMessage(System.Exception ex)
        {
            this.SendMessage(Program.log.BuildExceptionMessage(ex).ToString());
        }

        #endregion
    }
}
