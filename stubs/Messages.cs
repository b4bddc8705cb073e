// Stand-in for the messages of the torneTec EIF framework, which can't be had: messages and progress
// are written to the console.
using System;
using System.Collections.Generic;

namespace torneTec.EIF.Messages.Definitions
{
    /// <summary>
    /// Kinds of messages.
    /// </summary>
    public enum MessageType
    {
        Info,
        Warning,
        Error
    }
}

namespace torneTec.EIF.Messages.Definitions.Interfaces
{
    /// <summary>
    /// Takes messages.
    /// </summary>
    public interface IFMessages
    {
        /// <summary>
        /// Adds a message whose text is the format filled with the arguments.
        /// </summary>
        void AddMessage(MessageType type, string source, string id, string format, params object[] args);
    }

    /// <summary>
    /// Takes messages about the progress of a task of several steps.
    /// </summary>
    public interface IFMessagesProgress
    {
        /// <summary>
        /// Starts a task of the given number of steps and returns the handle of its messages.
        /// </summary>
        int GetProgressHandle(string name, int steps);

        /// <summary>
        /// Adds a message about a step of the task.
        /// </summary>
        void AddMessage(int handle, int step, string id, string text);

        /// <summary>
        /// Ends the task.
        /// </summary>
        void ReleaseProgressHandle(int handle);
    }

    /// <summary>
    /// Writes messages to the console.
    /// </summary>
    public class IFMessagesDefault : Object, IFMessages
    {
        /// <summary>
        /// Writes the message as one line: its type, source and text.
        /// </summary>
        public void AddMessage(MessageType type, string source, string id, string format, params object[] args)
        {
            Console.WriteLine("{0} [{1}] {2}", type, source, string.Format(format, args));
        }
    }

    /// <summary>
    /// Writes progress to the console.
    /// </summary>
    public class IFMessagesProgressDefault : IFMessagesProgress
    {
        #region Private Members
        private int lastHandle = 0;
        private Dictionary<int, int> steps = new Dictionary<int, int>();
        #endregion

        /// <summary>
        /// Starts a task and returns its handle.
        /// </summary>
        public int GetProgressHandle(string name, int steps)
        {
            this.steps[++lastHandle] = steps;
            Console.WriteLine("{0} ({1} steps)", name, steps);
            return lastHandle;
        }

        /// <summary>
        /// Writes the step of the task and the text.
        /// </summary>
        public void AddMessage(int handle, int step, string id, string text)
        {
            Console.WriteLine("  [{0}/{1}] {2}", step, steps[handle], text);
        }

        /// <summary>
        /// Ends the task; its handle is no longer valid.
        /// </summary>
        public void ReleaseProgressHandle(int handle)
        {
            steps.Remove(handle);
        }
    }
}
