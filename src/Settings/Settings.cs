/*
 * Loads connection settings from a settings.ini file beside the executable. Each value is found by
 * its label, taken up to the end of its line, trimmed and decrypted through PasswordEncoder, then
 * kept in static properties that Program reads. A decrypted passphrase compared with a fixed
 * string sets the bought flag. A missing file is reported by setting the port to "NotExist".
 */
using System;
using System.IO;

namespace connOrca
{
    [Serializable] //XMLの要素として出力可能であることを明示
    public class Settings4file
    {
        public string DBSrvIP { get; set; } // "localhost" or IPアドレス
        public string DBSrvPort { get; set; } // ORAC管理コンソールで確認
        public string DBconnectPw { get; set; } // ORAC管理コンソールで確認

        //XmlSerializeで使用するデフォルトコンストラクタが必要
        public Settings4file() {}
    }

    public class Settings
    {
        /// <summary>
        /// An exact match with the decrypted Passphrase entry sets bought, which makes Program
        /// print birth dates.
        /// </summary>
        public static string passPhrase = "YOUR_PASSPHRASE";//the passphrase to know if software has been bought

        public static string DBSrvIP { get; set; }
        public static string DBSrvPort { get; set; } // ORAC管理コンソールで確認
        public static string DBconnectPw { get; set; } // ORAC管理コンソールで確認

        public static string settingFile_location { get; set; }
        
        public static bool bought { get; set; }
        /// <summary>
        /// Environment.GetCommandLineArgs()[0] is the program's own path, so the file is found next
        /// to the executable whatever the working directory.
        /// </summary>
        public static void initiateSettings()
        {
            //set settings file location as the absolute path solver
            settingFile_location = Path.Combine(Directory.GetParent(Environment.GetCommandLineArgs()[0]).FullName, "settings.ini");
            readSettings();
        }
        public static void readSettings()
        {
            //ファイルが存在しているなら進める
            if (System.IO.File.Exists(settingFile_location))
            {
                if (System.IO.File.Exists(settingFile_location))
                {
                    //読み出し
                    string readtext = readFromFile(settingFile_location);
                    // A missing label yields an empty string that still goes through Decrypt. A
                    // decryption failure becomes "error", which Program checks on the port.
                    DBSrvIP = PasswordEncoder.Decrypt(readItemSettingFromText(readtext, "DB server IP="));
                    DBSrvPort = PasswordEncoder.Decrypt(readItemSettingFromText(readtext, "DB server port="));
                    DBconnectPw = PasswordEncoder.Decrypt(readItemSettingFromText(readtext, "Password="));
                    if ( PasswordEncoder.Decrypt(readItemSettingFromText(readtext, "Passphrase=")) == passPhrase )
                    {
                        bought = true;
                    }
                    else
                    {
                        bought = false;
                    }
                }
                else
                {
                    DBSrvIP = "";
                    DBSrvPort = "";
                    DBconnectPw = "";
                    bought = false;
                }
            }
            else
            {
                // The sentinel goes into the port because Program checks only the port.
                DBSrvPort = "NotExist";
                DBSrvIP = "";
                DBconnectPw = "";
                bought = false;
            }


        }

        /// <summary>
        /// A read failure is written to debug output and leaves the text empty, so every later
        /// lookup finds no label.
        /// </summary>
        private static string readFromFile(string fileName)
        {
            string readtext = "";
            try
            {
                //文字読み込み
                using (StreamReader sr = new StreamReader(fileName))
                {
                    //読み込みして表示
                    readtext = sr.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.Write(e.ToString());
            }

            return readtext;
        }


        /// <summary>
        /// Takes the first occurrence of the label anywhere in the text, and the value starts right
        /// after it: "DB server port= xyz==\r\n" yields " xyz==" before trimming.
        /// </summary>
        private static string readItemSettingFromText(string text, string itemName)
        {
            int itemStart = text.IndexOf(itemName);
            if (itemStart == -1 ) return "";
            else return getUntilNewLine(text, itemStart + itemName.Length);
        }


        //startPoint から改行まで文字を返す
        private static string getUntilNewLine(string text, int startPoint)
        {
            string returnText = "";
            // Collects characters until the first CR or LF or the end of the text, so a value
            // cannot span lines.
            for (int i = startPoint; i < text.Length; i++)
            {
                if (text[i].ToString() != "\r" && text[i].ToString() != "\n")
                {
                    returnText += text[i].ToString();
                }
                else
                {
                    break;
                }
            }


            //半角空白・全角空白を前後から消す
            for (int i = 0; i < returnText.Length; i++)
            {
                // Peels tabs, spaces and full-width spaces off the front one at a time, stopping
                // at the first other character. The loop below does the same at the back, so "
                // xyz== " ends as "xyz==". An empty value skips both loops, so Substring is never
                // called on it.
                if (returnText.Substring(0, 1) == "\t" || returnText.Substring(0, 1) == " " || returnText.Substring(0, 1) == "　")
                {
                    returnText = returnText.Substring(1);
                }
                else
                {
                    break;
                }
            }
            for (int i = 0; i < returnText.Length; i++)
            {
                if (returnText.Substring(returnText.Length - 1) == "\t" || returnText.Substring(returnText.Length - 1) == " " || returnText.Substring(returnText.Length - 1) == "　")
                {
                    returnText = returnText.Substring(0, returnText.Length - 1);
                }
                else
                {
                    break;
                }
            }
            //半角空白・全角空白を前後から消す　終

            return returnText;
        }
    }
}
