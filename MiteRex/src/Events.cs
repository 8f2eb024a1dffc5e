/*
 * Exposes three events that each carry a string (complete, update and error), each raised through
 * its own virtual method so a subclass can intercept it.
 */
using System;

namespace MiteRex
{
    public class Events
    {
        public event EventHandler<String> CompleteInvoked;
        public virtual void CompleteInvoke(String Update)
        {
            // With no subscribers the event is null, and raising it does nothing.
            if (CompleteInvoked != null)
                CompleteInvoked(this, Update);
        }

        public event EventHandler<String> UpdateInvoked;
        public virtual void UpdateInvoke(String Update)
        {
            if (UpdateInvoked != null)
                UpdateInvoked(this, Update);
        }

        public event EventHandler<String> ErrorInvoked;
        public virtual void ErrorInvoke(String Update)
        {
            if (ErrorInvoked != null)
                ErrorInvoked(this, Update);
        }
    }
}
