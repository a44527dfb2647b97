using System.Collections.Generic;
using System.Linq;
namespace OSFeedback
{
    public class EventQueue : List<LogEvent>
    { 
        /// <summary>
        /// Get head node, but do not dequeue it
        /// </summary>
        /// <returns></returns>
        public LogEvent Head()
        {
            if (0 < this.Count())
            {
                return this.ElementAt(0);
            }

            return null;
        }

        /// <summary>
        /// Get head node, and dequeue it
        /// </summary>
        /// <returns></returns>
        public void RemoveHead()
        {
            if (0 < Count)
            {
                this.RemoveAt(0);
            }
        }
    }
}
