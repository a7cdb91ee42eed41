/*
 * Exception for an unresponsive server; its only constructor sets a fixed Russian message.
 */
using System;

namespace Social {
    public class TimeoutException : Exception {
        public TimeoutException() : base("Сервер не отвечает на запросы.") {
        }
    }
}
