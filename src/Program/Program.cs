/*
 * Command-line client that looks up patients through an HTTP XML API and prints them to standard
 * output. Main loads and decrypts the connection settings through Settings and copies them into
 * static fields that both request methods read. It then chooses a mode by argument count: one
 * numeric ID fetches a single patient with RetPtInfo, and "/k" plus a name searches with
 * GetPtDataByName and prints the list with OutputPatients. Each lookup is attempted up to five
 * times, and false or null from a request method means "try again".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using CSharp.Japanese.Kanaxs;

namespace connOrca
{
    public class Program
    {
        /// <summary>
        /// These fields stay null until Main fills them after the settings load, so no request may
        /// be made before that.
        /// </summary>
        private static string HOST = null; // ORCAマスターのIPアドレス
        private static string PORT = null; // ORCAマスターの待ち受けポート
        private static string USER = null; // ORCAマスター認証ユーザ
        private static string PASSWD = null; // ORCAマスター認証パスワード
        private static string CONTENT_TYPE { get; set; } // contenttype

        static void Main(string[] args)
        {
            // Must run first: it locates settings.ini next to the executable and fills the static
            // Settings values, including the sentinel strings checked below.
            Settings.initiateSettings();

            // "error" means the stored port could not be decrypted and "NotExist" means
            // settings.ini is absent. In both cases the sentinel itself is printed and no request
            // is made.
            if (Settings.DBSrvPort == "error") Console.Write(Settings.DBSrvPort);//設定ファイル暗号化失敗
            else if (Settings.DBSrvPort == "NotExist") Console.Write(Settings.DBSrvPort);//設定ファイルに接続パスなし
            else
            {
                HOST = Settings.DBSrvIP; // ORAC管理コンソールで確認
                PORT = Settings.DBSrvPort; // ORAC管理コンソールで確認
                USER = "ormaster"; // ORAC管理コンソールで確認
                PASSWD = Settings.DBconnectPw; // ORAC管理コンソールで確認
                CONTENT_TYPE = "application/xml";

                switch (args.Length)
                {
                    case 1: // 引数がIDなら返す
                        
                        //引数が数値(ID)なら
                        if(IsOnlyNumber(args[0]))
                        {
                            // 情報を取得
                            bool isGetSuccessful = false;
                            // RetPtInfo returns true only after it has printed a patient name, so
                            // a success ends the loop. After five failures the program ends
                            // without output.
                            for(int i = 0; i < 5;i++)
                            {
                                isGetSuccessful = RetPtInfo(args[0]);
                                if (isGetSuccessful) break;
                            }
                        }
                        else //引数が数値でない場合
                        {
                            Console.WriteLine("IDが不正です。");
                            return;
                        }

                        break;

                    case 2: // 引数が検索なら検索を行う
                        
                        //SQLインジェクションに使われる特殊文字がないか
                        if (args[0] == "/k" && !IsSqlInjectionSuspected(args[1]))
                        {
                            // 情報を取得
                            List<Patient> listPatients = new List<Patient>();
                            // GetPtDataByName returns null on a network or parsing failure but an
                            // empty list when nobody matches. Only null triggers another attempt.
                            for (int i = 0; i < 5; i++)
                            {
                                listPatients = GetPtDataByName(args[1]);
                                if (listPatients != null) break;
                            }
                            

                            //情報を標準出力
                            OutputPatients(listPatients);
                        }
                        else //条件を満たしていなかった場合
                        {
                            Console.WriteLine("引数が不正です。");
                            return;
                        }

                        break;

                    default: //それ以外

                        Console.WriteLine("引数の数が不正です。");
                        break;
                }
            }
        }

        //ID指定で取得
        private static bool RetPtInfo(string _ptId)
        {
            #region 準備
            // Main admits only digits here, so the ID needs no escaping in the query string.
            string url = "http://" + HOST + ":" + PORT + "/api01rv2/patientgetv2?id=" + _ptId;

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "GET";
            req.Credentials = new NetworkCredential(USER, PASSWD);

            HttpWebResponse res = null;

            try
            {
                res = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException e)
            {
                // For HTTP error statuses the exception carries a response that is closed here to
                // release its connection. Every failure returns false, which Main retries.
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    e.Response.Close();
                }
                return false;
            }
            #endregion
            #region メイン処理
            //要素数記憶用
            int elementCount = 0;

            if (res != null)
            {
                Stream resStream = res.GetResponseStream();
                XmlReader xmlIn = XmlReader.Create(resStream);

                // ReadToFollowing only moves forward, so the fields must arrive in this order. If
                // one is missing, the reader runs to the end and every later lookup fails too.
                // Only WholeName counts toward success.
                if (xmlIn.ReadToFollowing("WholeName"))
                {
                    Console.WriteLine("Patient Name:" + xmlIn.ReadElementContentAsString());
                    elementCount++;
                }

                // The kana becomes half-width, and full-width spaces (for example between surname
                // and given name) become ASCII spaces.
                if (xmlIn.ReadToFollowing("WholeName_inKana"))
                {
                    //半角カナで出力
                    Console.WriteLine("Kana:" + Kana.ToHankakuKana(xmlIn.ReadElementContentAsString()).Replace("　", " "));
                }

                if (xmlIn.ReadToFollowing("BirthDate"))
                {
                    // The date appears only when the settings passphrase matched, otherwise the
                    // label is printed empty. Dashes become slashes, so 1980-04-01 prints as
                    // 1980/04/01.
                    if (Settings.bought)
                        Console.WriteLine("Birth date:" + xmlIn.ReadElementContentAsString().Replace("-", "/"));
                    else
                        Console.WriteLine("Birth date:");
                }

                // A Sex value other than 1 or 2 prints no Gender line at all.
                if (xmlIn.ReadToFollowing("Sex"))
                {
                    //出力 => 1:Man, 0:Woman
                    switch (xmlIn.ReadElementContentAsString())
                    {
                        case "1":
                            Console.WriteLine("Gender:1");
                            break;

                        case "2":
                            Console.WriteLine("Gender:0");
                            break;
                    }
                }

                resStream.Close();
                res.Close();
            }

            //要素数が1以上だったら成功と判定
            if (elementCount > 0)
                return true;
            else
                return false;
            #endregion
        }
        
        //名前から検索
        public static List<Patient> GetPtDataByName(string _name)
        {
            #region 準備

            // The search criteria travel in the XML body. The name is inserted as-is, and the
            // birth-date range, sex and in/out filters hold a single space.
            string url = "http://" + HOST + ":" + PORT + "/api01rv2/patientlst3v2?class=01"; // patientlst3(name, birthday, sex) request
            // 検索条件XML
            string data = "\r\n" +
                    "<data>\r\n" +
                    "        <patientlst3req type=\"record\">\r\n" +
                    "                <WholeName type=\"string\">" + _name + "</WholeName>\r\n" +
                    "                <Birth_StartDate type=\"string\"> </Birth_StartDate>\r\n" +
                    "                <Birth_EndDate type=\"string\"> </Birth_EndDate>\r\n" +
                    "                <Sex type=\"string\"> </Sex>\r\n" +
                    "                <InOut type=\"string\"> </InOut>\r\n" +
                    "        </patientlst3req>\r\n" +
                    "</data>\r\n" +
                    "      ";
            byte[] posData = Encoding.UTF8.GetBytes(data);
            //データ送信 start
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = CONTENT_TYPE;
            // This must be the UTF-8 byte count, not the string length. Each Japanese character
            // takes three bytes, so a two-kanji name adds six bytes.
            req.ContentLength = posData.Length;
            req.Credentials = new NetworkCredential(USER, PASSWD);

            HttpWebResponse res = null;
            #endregion
            #region Request

            try
            {
                // The body is written and its stream closed before GetResponse.
                Stream stream = req.GetRequestStream();
                stream.Write(posData, 0, posData.Length);
                stream.Close();
                res = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException e)
            {
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    e.Response.Close();
                }
                return null;
            }
            #endregion
            #region メイン処理
            List<Patient> list = new List<Patient>();

            // 成功レスポンスデータ取得 start
            if (res != null)
            {
                try
                {
                    Stream resStream = res.GetResponseStream();
                    using (XmlReader xr = XmlReader.Create(new StreamReader(resStream)))
                    {
                        string ptID = null;
                        string ptName = null;
                        string ptKana = null;
                        string ptBirthday = null;

                        string ptGender = null;
                        string ptGender_str = null;
                        string ptMemo = null;

                        // The XML is walked flat: elementName remembers the latest start tag, and
                        // each text node fills the field of that name. Indentation arrives as
                        // whitespace nodes, not Text, so it never overwrites a value.
                        string elementName = "";
                        while (xr.Read())
                        {
                            if (xr.NodeType == XmlNodeType.Element && !string.IsNullOrWhiteSpace(xr.Name))
                            {
                                elementName = xr.Name;
                            }
                            else if (xr.NodeType == XmlNodeType.Text)
                            {
                                switch (elementName)
                                {
                                    case "Patient_ID":
                                        ptID = xr.Value;
                                        break;

                                    case "WholeName":
                                        ptName = xr.Value;
                                        break;

                                    case "WholeName_inKana":
                                        ptKana = xr.Value;
                                        break;

                                    case "BirthDate":
                                        // Normalised through DateTime.Parse, so 1980-04-01 becomes
                                        // 1980/04/01. An unparsable date throws, and the catch
                                        // below turns the whole search into null.
                                        ptBirthday= DateTime.Parse(xr.Value).ToString("yyyy/MM/dd");
                                        break;
                                    case "Sex":
                                        // Same mapping as RetPtInfo (1 to 1, 2 to 0) plus a
                                        // Japanese male or female label. Other codes leave both
                                        // null.
                                        switch (xr.Value)
                                        {
                                            case "1":
                                                ptGender = "1";
                                                ptGender_str = "男性";
                                                break;
                                            case "2":
                                                ptGender = "0";
                                                ptGender_str = "女性";
                                                break;
                                        }
                                        break;
                                }
                            }
                            else if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "Patient_Information_child")
                            {
                                // Each Patient_Information_child end tag closes one record, and a
                                // record without a patient ID is dropped. The birthday string is
                                // parsed back to a date and the gender code to an int.
                                if (!string.IsNullOrWhiteSpace(ptID))
                                {
                                    list.Add(new Patient()
                                    {
                                        pt_id = ptID,
                                        pt_name = ptName,
                                        furigana = ptKana,
                                        birthday = ptBirthday == null ? null : DateTime.Parse(ptBirthday),
                                        gender = ptGender == null ? null : int.Parse(ptGender),
                                        gender_str = ptGender_str,
                                        pt_memo = ptMemo
                                    });
                                }
                                // Cleared after every record, kept or dropped, so a patient
                                // missing a field does not inherit the previous patient's value.
                                ptID = ptName = ptKana = ptBirthday = ptGender = ptGender_str = null;
                            }
                        }
                    }

                    resStream.Close();
                    res.Close();
                }
                catch (Exception)
                {
                    // Any reading or parsing failure discards partial results and returns null, so
                    // Main retries the whole request.
                    return null;
                }

                return list;
            }
            else
                return null;

            #endregion
        }

        public static void OutputPatients(List<Patient> _patients)
        {
            // Null, left after five failed searches, prints nothing. Only the ID and name of each
            // patient are shown.
            if (_patients == null) return;

            foreach(Patient pt in _patients)
            {
                Console.WriteLine("Patient ID:" + pt.pt_id);
                Console.WriteLine("Patient Name:" + pt.pt_name);
            }
        }

        //数値か判定
        public static bool IsOnlyNumber(string _str)
        {
            // The * quantifier also accepts zero digits, so an empty argument passes as an ID.
            return Regex.IsMatch(_str, @"^[0-9]*$");
        }

        //SQLインジェクションされそうか
        public static bool IsSqlInjectionSuspected(string _str)
        {
            // Inside the brackets | is literal, so the class matches a single quote, double quote,
            // percent, underscore or pipe. One occurrence anywhere rejects the name.
            return Regex.IsMatch(_str, "['|\"|%|_]");
        }


    }
}
