/*
 * Starts the app. A first argument that parses as a whole number from 1 to 5 sets
 * Constants.ProfileIndex; a missing or other value leaves it as it is. The profile folder is then
 * set up, and the main form runs on this thread.
 */
using System;
using System.Windows.Forms;

namespace TelviDex
{
    static class Program
    {
        /// <summary>
        /// 프로그램 시작점. 첫 번째 인자는 프로필(계정) 번호 1~5 입니다.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            int profileIndex;
            if (args.Length > 0 && int.TryParse(args[0], out profileIndex) && profileIndex >= 1 && profileIndex <= 5)
            {
                Constants.ProfileIndex = profileIndex;
            }
            Constants.InitProfileDir();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
