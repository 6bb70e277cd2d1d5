/*
 * Writes colored, timestamped console log lines tagged with the calling file, member and line,
 * which the compiler fills in through the caller-info parameters. Because each method is
 * Conditional on DEBUG, builds without that symbol drop the calls and their argument evaluation
 * entirely.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace AccompanyPC.Common
{
    public class LogUtil
    {
        // 错误日志
        [Conditional("DEBUG")]
        public static void e(string message, [CallerFilePath] string filePath = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            // Only the file name is kept, so a caller path such as C:\src\Main.cs prints as
            // Main.cs.
            string fileName = Path.GetFileName(filePath);
            // Time of day only, 24-hour, with no date.
            var time = DateTime.Now.ToString("HH:mm:ss");
            var location = $"[{fileName}::{memberName}::{lineNumber}]";

            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine($"{time} {location}  {message}");
            // Restores the default color so later console output is not left red.
            Console.ResetColor();
        }
        
        // 信息日志
        [Conditional("DEBUG")]
        public static void i(string message, [CallerFilePath] string filePath = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            string fileName = Path.GetFileName(filePath);
            var time = DateTime.Now.ToString("HH:mm:ss");
            var location = $"[{fileName}::{memberName}::{lineNumber}]";

            Console.ForegroundColor = ConsoleColor.Blue;
            Console.WriteLine($"{time} {location}  {message}");
            Console.ResetColor();
        }
        
        // 警告日志
        [Conditional("DEBUG")]
        public static void w(string message, [CallerFilePath] string filePath = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            string fileName = Path.GetFileName(filePath);
            var time = DateTime.Now.ToString("HH:mm:ss");
            var location = $"[{fileName}::{memberName}::{lineNumber}]";

            // The format matches e and i; only the color marks the level.
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine($"{time} {location}  {message}");
            Console.ResetColor();
        }
    }
}
