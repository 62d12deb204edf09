/*
 * Keeps the application's settings in memory and maps them to and from one XML file that has a
 * profile root. Load reads the file and hands the root node to MainSet and LogViewerSet. MainSet
 * builds one plugin settings object for each recognised child of Main/Plugins, keyed by its Key.
 * If reading fails, every section falls back to built-in defaults. Save rebuilds the whole
 * document from the current objects and writes it over the file. Plugin passwords go through
 * MachineEncrypt and MachineDecrypt, which tie the stored text to the current Windows user and
 * machine name.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;

namespace MdcQM
{
    #region 讀取預設的設定檔

    /// <summary>
    /// 這是一個以 Profile.XML 為祖宗的設定類別
    /// </summary>
    public class ProfileCenter
    {
        /// <summary>
        /// DESEncrypt and DESDecrypt both use this as the DES key, and MachineDecrypt relies on it
        /// to read values written with DES. Changing it makes existing DES-encrypted values
        /// unreadable.
        /// </summary>
        static byte[] byteKey = { 1, 2, 3, 4, 5, 6, 7, 8 };

        /// <summary>
        /// DES initialisation vector that pairs with byteKey. It must match between encryption and
        /// decryption for a value to round-trip.
        /// </summary>
        static byte[] byteIV = { 8, 7, 6, 5, 4, 3, 2, 1 };

        /// <summary>
        /// Static slot for one shared ProfileCenter instance. It is null until some caller assigns
        /// it.
        /// </summary>
        public static ProfileCenter Profile;

        /// <summary>
        /// 儲存的檔名
        /// </summary>
        private string _FileName;

        /// <summary>
        /// 主視窗用的設定
        /// </summary>
        public ProfileCenter.MainSet Main;

        /// <summary>
        /// 記錄檢視器的相關設定
        /// </summary>
        public LogViewerSet LogViewer;

        #region 存取真正的資料

        /// <summary>
        /// Reads the file at once, so Main and LogViewer are filled as soon as the constructor
        /// returns, either from the file or from defaults.
        /// </summary>
        public ProfileCenter(string file_path)
        {
            _FileName = file_path;
            Load();
        }

        public void Load()
        {
            // 讀取預設值
            XmlDocument xml = new XmlDocument();
            // A null resolver stops XmlDocument from fetching external resources such as DTDs
            // named in the file.
            xml.XmlResolver = null;
            try
            {
                xml.Load(_FileName);
                // If the file has no profile root, root is null. MainSet then throws when it calls
                // root.SelectSingleNode, and the catch below switches everything to defaults.
                XmlNode root = xml.SelectSingleNode("profile");
                Main = new MainSet(xml, root);
                LogViewer = new LogViewerSet(xml, root);
            }
            catch (System.Exception ex)
            {
                // Any failure lands here: a missing file, malformed XML, a missing root or a
                // duplicate plugin Key. The whole profile is replaced, not only the failing
                // section.
                LogCenter.Log.Append(LogCenter.LogState.Error, "Main", string.Format("載入 Profile.xml 失敗! 改採預設載入, 原因:{0}", ex.Message));

                // Passing null for the document makes each section keep only its built-in
                // defaults.
                Main = new MainSet(null, null);
                LogViewer = new LogViewerSet(null, null);
            }
        }

        /// <summary>
        /// Builds a fresh document instead of editing the loaded one, so elements the classes don't
        /// know about are dropped from the file. Returns false, after logging, if building or
        /// writing throws.
        /// </summary>
        public bool Save()
        {
            try
            {
                // 讀取預設值
                XmlDocument xdoc = new XmlDocument();
                // 第一行 XML 說明
                xdoc.AppendChild(xdoc.CreateXmlDeclaration("1.0", "big5", ""));
                // 開始真正的建立 XML 的結構
                XmlElement root = xdoc.CreateElement("profile");
                xdoc.AppendChild(root);
                // Main is written before LogViewer, so that order is the element order in the
                // saved file. Load finds sections by name, not by position.
                Main.Save(xdoc, root);
                LogViewer.Save(xdoc, root);
                // 寫出到檔案
                xdoc.Save(_FileName);
                return true;
            }
            catch (System.Exception ex)
            {
                LogCenter.Log.Append(LogCenter.LogState.Error, "Main", string.Format("儲存 Profile.xml 失敗! 原因:{0}", ex.Message));
            }
            return false;
        }
        #endregion
        #region 全域用的 Function

        /// <summary>
        /// Returns a string as long as the input, with most characters replaced by dots. Examples:
        /// 12 characters keep the first and last with 10 dots between, 7 characters keep only the
        /// first plus 6 dots, 4 characters become 4 dots. Null or empty input gives an empty
        /// string.
        /// </summary>
        public static string Mask(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            int length = str.Length;
            int mask_length = length;
            // The number of dots is the length minus the characters kept: 2 from 10 characters up,
            // 1 from 6 to 9, and none below 6.
            if (length >= 10)
            {
                mask_length -= 2;
            }
            else if (length >= 6)
            {
                mask_length -= 1;
            }
            StringBuilder buf = new StringBuilder(str.Length);
            if (length >= 6)
            {
                buf.Append(str[0]);
            }
            // The first character is added only from length 6 up and the last only from length 10
            // up, matching the counts subtracted above.
            for (int i = 0; i < mask_length; i++)
            {
                buf.Append('.');
            }
            if (length >= 10)
            {
                buf.Append(str[str.Length - 1]);
            }
            return buf.ToString();
        }

        /// <summary>
        /// Writes the string through a StreamWriter into a DES CryptoStream and returns the
        /// encrypted bytes held in memory. DESDecrypt reverses it with the same static key and IV.
        /// </summary>
        public static byte[] DESEncrypt(string strInput)
        {
            DES des = null;
            ICryptoTransform ct = null;
            MemoryStream ms = null;
            CryptoStream cs = null;
            StreamWriter sw = null;
            byte[] byteOutput = null;
            try
            {
                des = DES.Create();
                des.Key = byteKey;
                des.IV = byteIV;
                ct = des.CreateEncryptor();
                ms = new MemoryStream();
                cs = new CryptoStream(ms, ct, System.Security.Cryptography.CryptoStreamMode.Write);
                sw = new StreamWriter(cs);
                sw.Write(strInput);
                // The writer and the CryptoStream must be closed before ToArray. Closing flushes
                // the writer and lets the CryptoStream write its final padded block, and without
                // it the output would be cut short.
                sw.Close();
                cs.Close();
                byteOutput = ms.ToArray();
                ms.Close();
                return byteOutput;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
                if (cs != null)
                {
                    cs.Close();
                }
                if (ms != null)
                {
                    ms.Close();
                }
            }
        }

        /// <summary>
        /// Decrypts bytes made by DESEncrypt and reads them back as text. Wrong or damaged input
        /// throws a CryptographicException, which goes to the caller.
        /// </summary>
        public static string DESDecrypt(byte[] byteInput)
        {
            DES des = null;
            ICryptoTransform ct = null;
            MemoryStream ms = null;
            CryptoStream cs = null;
            StreamReader sr = null;
            string strOutput = string.Empty;
            try
            {
                des = DES.Create();
                des.Key = byteKey;
                des.IV = byteIV;
                ct = des.CreateDecryptor();
                // The MemoryStream wraps the caller's array directly, and the CryptoStream
                // decrypts it as ReadToEnd pulls data through.
                ms = new MemoryStream(byteInput);
                cs = new CryptoStream(ms, ct, System.Security.Cryptography.CryptoStreamMode.Read);
                sr = new StreamReader(cs);
                strOutput = sr.ReadToEnd();
                sr.Close();
                cs.Close();
                ms.Close();
                return strOutput;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
                if (cs != null)
                {
                    cs.Close();
                }
                if (ms != null)
                {
                    ms.Close();
                }
            }
        }

        /// <summary>
        /// 將機密資料加密成 Base64 後的文字
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string MachineEncrypt(string input)
        {
            try
            {
                // Null or empty input, and any exception below, both give string.Empty, so callers
                // can't tell an empty value from a failure.
                if (!string.IsNullOrEmpty(input))
                {
                    System.Random rand = new Random();
                    // 加密成 Base64 後送回
                    StringBuilder buf = new StringBuilder();
                    // The loop bound is drawn again on every pass, so it always runs at least 10
                    // and at most 19 times. Each pass adds a random value from 0 to 254 as one or
                    // two hex digits, so the same input encrypts differently each time.
                    for (int i = 0; i < rand.Next(10) + 10; i++)
                    {
                        buf.Append(rand.Next(255).ToString("X"));
                    }
                    // The plain text is tab-separated padding, input, machine name and padding,
                    // which MachineDecrypt splits into exactly four fields. Input that contains a
                    // tab splits into more fields and can't be read back.
                    buf.Append('\t');
                    buf.Append(input);
                    buf.Append('\t');
                    buf.Append(System.Environment.MachineName);
                    buf.Append('\t');
                    for (int i = 0; i < rand.Next(10) + 10; i++)
                    {
                        buf.Append(rand.Next(255).ToString("X"));
                    }
                    // 以 Windows 使用者的 DPAPI 加密, 金鑰不在程式中
                    byte[] encrypted_data = ProtectedData.Protect(Encoding.UTF8.GetBytes(buf.ToString()), null, DataProtectionScope.CurrentUser);

                    // DPAPI with CurrentUser scope means only the same Windows user can unprotect
                    // the bytes. Base64 makes them fit in an XML text node.
                    return System.Convert.ToBase64String(encrypted_data);
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// 與 MachineEncrypt 對應的動作
        /// </summary>
        /// <param name="base64"></param>
        /// <param name="fail_use_raw"></param>
        /// <returns></returns>
        public static string MachineDecrypt(string base64, bool fail_use_raw)
        {
            // Returns the input part of a value made by MachineEncrypt only if it decrypts and
            // names this machine. Otherwise it returns string.Empty, or with fail_use_raw returns
            // short text as it was given.
            try
            {
                if (!string.IsNullOrEmpty(base64))
                {
                    // 將 Base64 的資料轉成 byte[]
                    byte[] encrypted_data = System.Convert.FromBase64String(base64);
                    // 對 byte[] 解密回到資料
                    string decrypt;
                    // The DPAPI attempt comes first. Only a CryptographicException from it moves
                    // on to DES, and a DES failure is caught by the outer catch.
                    try
                    {
                        decrypt = Encoding.UTF8.GetString(ProtectedData.Unprotect(encrypted_data, null, DataProtectionScope.CurrentUser));
                    }
                    catch (CryptographicException)
                    {
                        // 舊版設定檔的 DES 加密資料, 下次儲存時改以 DPAPI 加密
                        decrypt = DESDecrypt(encrypted_data);
                    }
                    if (!string.IsNullOrEmpty(decrypt))
                    {
                        // 檢查一下該登入資料是不是這一台電腦做出來的
                        string[] raw = decrypt.Split('\t');
                        // Four fields with this machine's name in the third are required, so a
                        // profile copied to another computer yields no value even if the bytes
                        // decrypt.
                        if (raw.Length == 4 && raw[2] == System.Environment.MachineName)
                        {
                            // 是這一台電腦做出來的, 解密成功
                            return raw[1];
                        }
                    }
                }
            }
            catch
            {
            }
            // Lets short plain values pass unchanged. For example, "abc123" is not valid Base64
            // and fails to decode, and since it has 6 characters it is returned as is. A DPAPI
            // Base64 string from another machine is longer than 16 characters, so it gives empty
            // instead.
            if (fail_use_raw && base64.Length <= 16)
            {
                // 解密失敗, 且來源長度小於等於 16 則當成原始資料送回
                return base64;
            }
            return string.Empty;
        }
        #endregion

        #region 設定檔

        /// <summary>
        /// Settings of the Main element: Value, MinHide and the plugin settings found under
        /// Main/Plugins.
        /// </summary>
        public class MainSet
        {
            public int Value;

            public bool MinHide;

            /// <summary>
            /// Keyed by each plugin's Key, not by its element name. Two plugins with the same Key
            /// can't both be loaded.
            /// </summary>
            public Dictionary<string, PluginBaseSet> Plugins = new Dictionary<string, PluginBaseSet>();

            public MainSet(XmlDocument xdoc, XmlNode root)
            {
                Load(xdoc, root);
            }

            private void Load(XmlDocument xdoc, XmlNode root)
            {
                // Value starts at 10 and MinHide at false, and XmlAPI.Read can replace them if
                // Main has those children. With a null document, Plugins stays the empty
                // dictionary from its initializer.
                Value = 10;
                if (xdoc == null)
                {
                    return;
                }
                XmlNode node = root.SelectSingleNode("Main");
                if (node != null)
                {
                    XmlAPI.Read(node, "Value", ref Value, 0, 100);
                    XmlAPI.Read(node, "MinHide", ref MinHide, false);
                }
                // The dictionary is replaced even when there is no Main element, so a profile
                // without Main/Plugins loads with no plugins.
                Plugins = new Dictionary<string, PluginBaseSet>();
                XmlNode plugin = node != null ? node.SelectSingleNode("Plugins") : null;
                if (plugin != null)
                {
                    for (int i = 0; i < plugin.ChildNodes.Count; i++)
                    {
                        XmlNode child = plugin.ChildNodes.Item(i);
                        // The element name chooses the settings class, and it matches the
                        // MyServiceName each class uses as its element name in Save. Elements with
                        // other names are skipped silently.
                        switch (child.Name)
                        {
                            case "MDC":
                                {
                                    MDCProfile mdcProfile = new MDCProfile(xdoc, child);
                                    // Dictionary.Add throws on a duplicate Key. The exception
                                    // escapes to ProfileCenter.Load, which then falls back to
                                    // defaults for the whole profile.
                                    this.Plugins.Add(mdcProfile.Key, mdcProfile);
                                    break;
                                }
                            case "IB":
                                {
                                    IBProfile ibProfile = new IBProfile(xdoc, child);
                                    this.Plugins.Add(ibProfile.Key, ibProfile);
                                    break;
                                }
                            case "DDE":
                                {
                                    DDEProfile ddeProfile = new DDEProfile(xdoc, child);
                                    this.Plugins.Add(ddeProfile.Key, ddeProfile);
                                    break;
                                }
                        }
                    }
                }
            }

            /// <summary>
            /// Expects root to belong to xdoc. Each plugin appends its own element, named by its
            /// service name, under Plugins, so the file loads back through the switch in Load.
            /// </summary>
            public void Save(XmlDocument xdoc, XmlNode root)
            {
                XmlElement node = xdoc.CreateElement("Main");
                node.AppendChild(XmlAPI.CreateNode(xdoc, "Value", Value));
                node.AppendChild(XmlAPI.CreateNode(xdoc, "MinHide", MinHide));
                XmlElement plugin = xdoc.CreateElement("Plugins");
                node.AppendChild(plugin);
                foreach (KeyValuePair<string, PluginBaseSet> item in Plugins)
                {
                    item.Value.Save(xdoc, plugin);
                }
                root.AppendChild(node);
            }

        }


        /// <summary>
        /// Settings of the LogViewer element. AutoScroll defaults to true and LimitRow to 500, and
        /// a missing element or a null document keeps these defaults.
        /// </summary>
        public class LogViewerSet
        {
            public bool AutoScroll;

            public int LimitRow;

            public LogViewerSet(XmlDocument xdoc, XmlNode root)
            {
                Load(xdoc, root);
            }

            private void Load(XmlDocument xdoc, XmlNode root)
            {
                AutoScroll = true;
                LimitRow = 500;
                if (xdoc == null)
                {
                    return;
                }
                XmlNode node = root.SelectSingleNode("LogViewer");
                if (node != null)
                {
                    XmlAPI.Read(node, "AutoScroll", ref AutoScroll, AutoScroll);
                    XmlAPI.Read(node, "LimitRow", ref LimitRow, 200, 10000);
                }
            }

            public void Save(XmlDocument xdoc, XmlNode root)
            {
                XmlElement node = xdoc.CreateElement("LogViewer");
                node.AppendChild(XmlAPI.CreateNode(xdoc, "AutoScroll", AutoScroll));
                node.AppendChild(XmlAPI.CreateNode(xdoc, "LimitRow", LimitRow));
                root.AppendChild(node);
            }
        }
        
        /// <summary>
        /// 所有的 PluginSet 的 parent
        /// </summary>
        public abstract class PluginBaseSet
        {
            /// <summary>
            /// Key is what MainSet.Plugins is indexed by. Each subclass resets it to its service
            /// name before reading, so it only differs from ServiceName when the file gives another
            /// Key.
            /// </summary>
            public string Key;
            public string Alias;
            public bool AutoRun;

            /// <summary>
            /// 從設定檔讀出資料到這個 class 來
            /// </summary>
            /// <param name="xdoc"></param>
            /// <param name="root"></param>
            public abstract void Load(XmlDocument xdoc, XmlNode root);
            /// <summary>
            /// 將目前的資料儲存到 設定檔中
            /// </summary>
            /// <param name="xdoc"></param>
            /// <param name="root"></param>
            public abstract void Save(XmlDocument xdoc, XmlNode root);

            /// <summary>
            /// 建立符合這個 Plugin Profile 的 設定
            /// </summary>
            /// <returns></returns>
            public abstract UCSetupBase CreateControl(IProxy proxy);

            /// <summary>
            /// Set only by the constructor, from the literal each subclass passes. It is not read
            /// from or written to the file.
            /// </summary>
            public string ServiceName
            {
                get;
                private set;
            }

            protected PluginBaseSet(string serviceName)
            {
                ServiceName = serviceName;
            }

        }

        /// <summary>
        /// MDC 的設定點
        /// </summary>
        public class MDCProfile : PluginBaseSet
        {
            public const string MyServiceName = "MDC";
            public string IPPort;
            public string ID;
            public string Password;

            public MDCProfile(XmlDocument xdoc, XmlNode root)
                : base("MDC")
            {
                Load(xdoc, root);
            }

            /// <summary>
            /// Resets every field except Alias before the null check, so Load with a null document
            /// gives the defaults. Alias keeps whatever value it had before.
            /// </summary>
            public override void Load(XmlDocument xdoc, XmlNode root)
            {
                Key = MyServiceName;
                IPPort = "";
                ID = "";
                Password = "";
                if (xdoc == null)
                {
                    return;
                }
                XmlAPI.Read(root, "Key", ref Key, Key);
                XmlAPI.Read(root, "Alias", ref Alias, Alias);
                XmlAPI.Read(root, "AutoRun", ref AutoRun, AutoRun);
                XmlAPI.Read(root, "IPPort", ref IPPort, IPPort);
                XmlAPI.Read(root, "ID", ref ID, ID);
                XmlAPI.Read(root, "Password", ref Password, Password);
                // The stored value is turned back into the plain password here. Short unencrypted
                // values are kept through fail_use_raw, and a value encrypted for another user or
                // machine becomes empty.
                Password = ProfileCenter.MachineDecrypt(Password, true);
            }

            public override void Save(XmlDocument xdoc, XmlNode root)
            {
                XmlElement node = xdoc.CreateElement(MyServiceName);
                node.AppendChild(XmlAPI.CreateNode(xdoc, "Key", Key));
                node.AppendChild(XmlAPI.CreateNode(xdoc, "Alias", Alias));
                node.AppendChild(XmlAPI.CreateNode(xdoc, "AutoRun", AutoRun));
                node.AppendChild(XmlAPI.CreateNode(xdoc, "IPPort", IPPort));
                node.AppendChild(XmlAPI.CreateNode(xdoc, "ID", ID));
                // Only an encrypted form of Password goes into the file, and an empty Password is
                // written as an empty string.
                node.AppendChild(XmlAPI.CreateNode(xdoc, "Password", ProfileCenter.MachineEncrypt(Password)));
                root.AppendChild(node);
            }

            /// <summary>
            /// The setup control gets this instance through PluginSet, so edits in the control
            /// change this object, which Save then writes.
            /// </summary>
            public override UCSetupBase CreateControl(IProxy proxy)
            {
                return new MdcQM.Plugin.MDC.MDCSetup { PluginSet = this };
            }

            /// <summary>
            /// The password is masked so it can appear in logs or UI text without showing its
            /// value.
            /// </summary>
            public override string ToString()
            {
                return string.Format("IPPort={0}, ID={1}, Password={2}", IPPort, ID, ProfileCenter.Mask(Password));
            }
        }

        public class DDEProfile : PluginBaseSet
        {
            public const string MyServiceName = "DDE";
            public string Service;

            public DDEProfile(XmlDocument xdoc, XmlNode root)
                : base("DDE")
            {
                Load(xdoc, root);
            }

            public override void Load(XmlDocument xdoc, XmlNode root)
            {
                Key = MyServiceName;
                // Service defaults to "MDC" and Key to "DDE". Both are kept when the document is
                // null or the elements are missing.
                Service = "MDC";
                if (xdoc == null)
                {
                    return;
                }
                XmlAPI.Read(root, "Key", ref Key, Key);
                XmlAPI.Read(root, "Alias", ref Alias, Alias);
                XmlAPI.Read(root, "AutoRun", ref AutoRun, AutoRun);
                XmlAPI.Read(root, "Service", ref Service, Service);
            }

            public override void Save(XmlDocument xdoc, XmlNode root)
            {
                XmlElement node = xdoc.CreateElement(MyServiceName);
                node.AppendChild(XmlAPI.CreateNode(xdoc, "Key", Key));
                node.AppendChild(XmlAPI.CreateNode(xdoc, "Alias", Alias));
                node.AppendChild(XmlAPI.CreateNode(xdoc, "AutoRun", AutoRun));
                node.AppendChild(XmlAPI.CreateNode(xdoc, "Service", Service));
                root.AppendChild(node);
            }

            public override UCSetupBase CreateControl(IProxy proxy)
            {
                return new MdcQM.Plugin.DDE.DDESetup { PluginSet = this };
            }

            public override string ToString()
            {
                return string.Format("Service={0}", Service);
            }
        }

        /// <summary>
        /// IB 的設定點
        /// </summary>
        public class IBProfile : PluginBaseSet
        {
            public const string MyServiceName = "IB";
            /// <summary>
            /// 成交量和 TV 是反應的設定, 面板是採用此選項
            /// </summary>
            public const int MC12Tick_VolumnTV = 0;
            /// <summary>
            /// 一般的做法, 不過量和 TV 的單位有所不同
            /// </summary>
            public const int MC12Tick_Normal = 1;
            /// <summary>
            /// 在 12T 之前補一個 0 的 tick, 不過公式撰寫的時候要留意到，因為換日後第一筆成交的 TV 會很大
            /// </summary>
            public const int MC12Tick_InsertZeroBefore = 2;
            /// <summary>
            /// 有時候 IB 上傳的成交價是 (Bid * Ask) / (Bid + Ask)，所以要把量是 0 但是最近的價格抓來取代
            /// </summary>
            public const int MC12Tick_SwapBidDeal = 3;

            public ushort Port;

            public IBProfile(XmlDocument xdoc, XmlNode root)
                : base("IB")
            {
                Load(xdoc, root);
            }

            public override void Load(XmlDocument xdoc, XmlNode root)
            {
                Key = MyServiceName;
                // The default Port stays when the document is null or XmlAPI.Read finds no Port
                // element. The ushort field holds only values from 0 to 65535.
                Port = 7496;
                if (xdoc == null)
                {
                    return;
                }
                XmlAPI.Read(root, "Key", ref Key, Key);
                XmlAPI.Read(root, "Alias", ref Alias, Alias);
                XmlAPI.Read(root, "AutoRun", ref AutoRun, AutoRun);
                XmlAPI.Read(root, "Port", ref Port, Port);
            }
            
            public override void Save(XmlDocument xdoc, XmlNode root)
            {
                XmlElement node = xdoc.CreateElement(MyServiceName);
                node.AppendChild(XmlAPI.CreateNode(xdoc, "Key", Key));
                node.AppendChild(XmlAPI.CreateNode(xdoc, "Alias", Alias));
                node.AppendChild(XmlAPI.CreateNode(xdoc, "AutoRun", AutoRun));
                node.AppendChild(XmlAPI.CreateNode(xdoc, "Port", Port));
                root.AppendChild(node);
            }

            /// <summary>
            /// Returns an IBSetup bound to this profile through PluginSet, in the same way as the
            /// other plugin classes.
            /// </summary>
            public override UCSetupBase CreateControl(IProxy proxy)
            {
                return new MdcQM.Plugin.IB.IBSetup { PluginSet = this };
            }

            public override string ToString()
            {
                return string.Format("Port={0}", Port);
            }
        }
        #endregion
    }
    #endregion
}
