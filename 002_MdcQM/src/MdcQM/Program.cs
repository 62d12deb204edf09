/*
 * Entry point of the desktop application. It refuses to run a second copy, creates the shared log,
 * and loads the profile from Profile.xml in the program folder. It then runs the main form, and on
 * exit saves the profile and stops the log.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace MdcQM {
    /// <summary>
    /// 主程式
    /// </summary>
    static class Program {
        
        /// <summary>
        /// MainService
        /// </summary>
        public static string ServiceName="Main";

        /// <summary>
        /// 啟動程式入口
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Any other process with the same name counts as a running copy, so this one shows a
            // message and exits before anything is created.
            string process_name = Process.GetCurrentProcess().ProcessName;
            Process[] processarray = Process.GetProcessesByName(process_name);
            if (processarray.Length > 1) {
                MessageBox.Show(string.Format("無法重複開啟 {0}", Application.ProductName));
                return;
            }


            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try {
                // The log must exist before anything else, so a failure here ends start-up at
                // once.
                LogCenter.Log = new LogCenter(AppDomain.CurrentDomain.BaseDirectory);
            } catch (Exception ex) {
                MessageBox.Show(string.Format("[1000] 建立 Log 日誌檔案失敗!\n原因:{0}", ex.Message), "Log Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string profile_path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profile.xml");
            ProfileCenter.Profile = new ProfileCenter(profile_path);

            LogCenter.Log.Append(LogCenter.LogState.Information, ServiceName, string.Format("MdcQM Start Running Ver:{0}", Application.ProductVersion));
                        

            Application.Run(new frmMain());

            // Runs after the main form closes. The profile is saved before the log stops, and a
            // failure to stop the log is only shown.
            ProfileCenter.Profile.Save();

            try {
                LogCenter.Log.Stop();
            } catch (Exception ex) {
                MessageBox.Show(string.Format("[1001] 收尾 Log 日誌檔案失敗!\n原因:{0}", ex.Message), "Log Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
