/*
 * Native platform bridge for desktop. Init attaches it to a root object, and Instance returns it
 * (null before Init). Native calls return an empty string, and confirmation prompts are asked and
 * answered on the console.
 */
using System;
using UnityEngine;
using Zero.Plugins.Base;
using Zero.TelnoLio.Utils;

namespace Zero.TelnoLio.Manager
{
    /// <summary>
    /// 原生平台代理。桌面版没有手机SDK：原生调用返回 ""，确认框在控制台上询问
    /// </summary>
    public class NativeProxy : BaseNativeProxy
    {
        private static NativeProxy _instance = null;
        public static NativeProxy Instance { get { return _instance; } }

        public static void Init(GameObject root)
        {
            // Calling Init again adds another component, and Instance then points to the newest
            // one.
            _instance = root.AddComponent<NativeProxy>();
        }

        public string CommonCallNative(string name, string args)
        {
            return "";
        }

        /// <summary>
        /// 原生回调：是否正在下载安装包
        /// </summary>
        public void callback_CheckUpdateDownload(string isDowningApk)
        {
            bool downing;
            // TryParse accepts true or false in any letter case; any other text gives false.
            bool.TryParse(isDowningApk, out downing);
            DevBaseConfig.SetIsDowningApk(downing);
        }

        /// <summary>
        /// 输入 ok 或 cancel 的文字作答；输入结束视为 cancel
        /// </summary>
        public void showConfirm(string title, string content, string ok, string cancel, showConfirmCallback onOk, showConfirmCallback onCancel)
        {
            // Blocks the calling thread until an answer matches, and asks again on any other
            // input. Answers are trimmed and compared ignoring case. Cancel is checked first, so
            // it wins if both labels are the same.
            while (true)
            {
                Console.WriteLine("{0}: {1} [{2}/{3}]", title, content, ok, cancel);
                string answer = Console.ReadLine();
                if (null == answer || string.Equals(answer.Trim(), cancel, StringComparison.OrdinalIgnoreCase))
                {
                    if (null != onCancel) onCancel();
                    return;
                }
                if (string.Equals(answer.Trim(), ok, StringComparison.OrdinalIgnoreCase))
                {
                    if (null != onOk) onOk();
                    return;
                }
            }
        }

        public void exit()
        {
            Application.Quit();
        }
    }
}
