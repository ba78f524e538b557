/*
 * Writes messages to the console in green for success or red for errors, with or without a
 * newline; each method afterwards sets the foreground to white, not back to the color that was in
 * use before.
 */
using System;

namespace UpgradeAccout.Log
{
    public sealed class Printf
    {
        public static void Success(String message)
        {
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Write(message);
            Console.ForegroundColor = ConsoleColor.White;
        }

        public static void SuccessLine(String message)
        {
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(message);
            Console.ForegroundColor = ConsoleColor.White;
        }

        public static void Error(String message)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.Write(message);
            Console.ForegroundColor = ConsoleColor.White;
        }

        public static void ErrorLine(String message)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(message);
            Console.ForegroundColor = ConsoleColor.White;
        }
    }
}
