/*
 * Passes user notifications to an IMessageGenerator supplied at construction, so the
 * implementation passed in decides how messages and exceptions reach the user.
 */
using System;

namespace PlaceBlockGroup
{
    /// <summary>
    /// Notification Generating Interface
    /// </summary>
    public interface IMessageGenerator
    {
        void SendMessage(string message);

        void SendExceptionMessage(Exception ex);
    }

    /// <summary>
    /// Notification Message Generator Action
    /// </summary>
    public class MessageGenerator
    {
        private IMessageGenerator action;

        public MessageGenerator(IMessageGenerator concreteAction)
        {
            // Both send methods forward to this object unchanged.
            this.action = concreteAction;
        }

        public void SendMessageToUser(string message)
        {
            action.SendMessage(message);
        }

        public void SendExceptionToUser(System.Exception ex)
        {
            action.SendExceptionMessage(ex);
        }
    }
}
