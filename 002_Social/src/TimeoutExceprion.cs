using System;

namespace Social {
    public class TimeoutExceprion : Exception {
        /// <summary>
        /// Only a parameterless constructor exists, so callers cannot change the message.
        /// </summary>
        public TimeoutExceprion() : base("Сервер не отвечает на запросы.") {
        }
    }
}
