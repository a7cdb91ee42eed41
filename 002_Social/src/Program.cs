/*
 * Entry point that registers a crash logger, then creates DatabaseContainer and ConnectionManager,
 * whose constructor blocks on console input.
 */
using System;
using Database;

namespace Social
{
    class Program
    {
        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            new DatabaseContainer();
            new ConnectionManager();
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string name = "crash_log";
            int num = 1;
            string path = System.Environment.CurrentDirectory + "/" + name + ".txt";
            // Finds the first free name: crash_log.txt, then crash_log1.txt, crash_log2.txt and so
            // on, so earlier logs are kept.
            while (System.IO.File.Exists(path))
            {
                path = System.Environment.CurrentDirectory + "/" + name + num + ".txt";
                num += 1;
            }
            using (System.IO.StreamWriter file =
                new System.IO.StreamWriter(path))
            {
                file.WriteLine(e.ExceptionObject.ToString());
            }
        }
    }
}
