/*
 * Checks whether domain names can be registered by building candidate names around a word typed by
 * the user, padded with letters and digits, and asking a web API about each one. Main reads the
 * word, the target length and the suffix choice, then builds one list of full domain names per
 * suffix and starts one thread per name. Each thread runs Calculate, which posts a form through
 * Post and reads the JSON reply into the apimodel classes. Results are kept as folders: cz for
 * names that can be registered and bcz for names found taken. Main skips any name that already has
 * a bcz folder, so a later run does not look it up again. The static fields are shared by all
 * threads, and writes to the console's status row go through consoleLock.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace ConsoleApp3
{
    /// <summary>
    /// Holds all state in static fields, because the worker threads started by Main reach it only
    /// through Calculate's single object argument.
    /// </summary>
    class Program
    {
        /// <summary>
        /// The 36 characters used to pad the word: the digits first, then the lowercase letters.
        /// Each padding position loops over all of them.
        /// </summary>
        static List<string> constant = new List<string> { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z" };
        static string keyname;
        /// <summary>
        /// Full candidate domain names for the suffix being scanned. Each padding case replaces it
        /// with a new list before filling it.
        /// </summary>
        static List<string> key = new List<string>();
        static string keylength = "4";
        static string keysuffix = "1";
        static List<string> keysuffixes = new List<string>();
        static StreamWriter sw;
        /// <summary>
        /// The console row where the current status line is drawn. The prompts and answers sit
        /// above it, and it moves down by one for each extra line printed below them.
        /// </summary>
        static int statusRow = 8;//设置 控制台起始行数
        /// <summary>
        /// Pause in milliseconds between thread starts, read from the ThreadTime app setting.
        /// Convert.ToInt32 turns a missing setting into 0 and throws on text that is not a number.
        /// </summary>
        static int threadTime = Convert.ToInt32(ConfigurationManager.AppSettings["ThreadTime"]);
        static StreamWriter sw1;
        static string czym = string.Empty;
        static string bczym = string.Empty;
        /// <summary>
        /// Locks each cursor move together with the write that follows it, and each change to
        /// statusRow, so two threads do not interleave them on the shared console.
        /// </summary>
        static object consoleLock = new object();
        static void Main(string[] args)
        {
            Console.WriteLine("----------欢迎使用域名扫描【by：TelroRix】----------");
            Console.WriteLine("请输入需要自定义的名称");
            keyname = Console.ReadLine();
            // A null name becomes an empty string, so that keyname.Length below cannot throw. With
            // an empty name the padding alone makes up the whole name.
            keyname = string.IsNullOrEmpty(keyname) ? "" : keyname;
            Console.WriteLine("请输入域名的最大长度(最大为4)");
            keylength = Console.ReadLine();
            Console.WriteLine("请选择域名后缀：0全部,1.com,2.net,3.club,4.vip,5.top,6.xyz,7.icu,8.cn,9.net.cn,10:手动输入");
            keysuffix = Console.ReadLine();
            // Choices 1 to 9 add one suffix and choice 0 adds all nine. Choice 10 takes a typed
            // suffix as it is, so the user must include the leading dot. Any other answer prints
            // an error and ends the program before any lookup.
            keysuffixes = new List<string>();
            switch (keysuffix)
            {
                case "1":
                    keysuffixes.Add(".com");
                    break;
                case "2":
                    keysuffixes.Add(".net");
                    break;
                case "3":
                    keysuffixes.Add(".club");
                    break;
                case "4":
                    keysuffixes.Add(".vip");
                    break;
                case "5":
                    keysuffixes.Add(".top");
                    break;
                case "6":
                    keysuffixes.Add(".xyz");
                    break;
                case "7":
                    keysuffixes.Add(".icu");
                    break;
                case "8":
                    keysuffixes.Add(".cn");
                    break;
                case "9":
                    keysuffixes.Add(".net.cn");
                    break;
                case "10":
                    Console.WriteLine("请输入域名后缀，带.");
                    keysuffix = Console.ReadLine();
                    keysuffixes.Add(keysuffix);
                    // The extra prompt moves the status line down so that it does not overwrite
                    // the prompt.
                    statusRow++;
                    break;
                case "0":
                    keysuffixes.Add(".com");
                    keysuffixes.Add(".net");
                    keysuffixes.Add(".club");
                    keysuffixes.Add(".vip");
                    keysuffixes.Add(".top");
                    keysuffixes.Add(".xyz");
                    keysuffixes.Add(".icu");
                    keysuffixes.Add(".cn");
                    keysuffixes.Add(".net.cn");
                    break;
                default:
                    Console.WriteLine("错误，请重试");
                    return;
            }
            List<Thread> threads = new List<Thread>();
            // A name of exactly four characters goes into key as it is, with no suffix and no
            // padding.
            if (keyname.Length == 4)
            {
                key.Add(keyname);
            }
            else
            {
                int pass = 0;
                // The number of characters to add. For example, a length of "4" with the word
                // "new" gives 4 − 3 = 1, and case 1 then builds names such as anew.com and
                // newa.com. A length that is not a number throws FormatException here.
                int padWidth = Convert.ToInt32(keylength) - keyname.Length;
                for (int k1 = 0; k1 < keysuffixes.Count; k1++)
                {
                    // pass is cleared for each suffix, so every suffix gets both its prefix pass
                    // and its suffix pass.
                    pass = 0;
                    switch (padWidth)
                    {
                        case 1://补1位，即anew.com or newa.com
                            key = new List<string>();
                            for (int i = 0; i < constant.Count; i++)
                            {
                                if (pass == 0)
                                {
                                    // Case 1 walks the 36 characters twice: with pass at 0 each one
                                    // goes before the word, and with pass at 1 after it. Any name
                                    // that already has a folder under bcz is skipped, so names
                                    // found taken on an earlier run are not asked again.
                                    if (!Directory.Exists(Environment.CurrentDirectory + "/bcz/" + constant[i] + keyname + keysuffixes[k1]))
                                    {
                                        key.Add(constant[i] + keyname + keysuffixes[k1]);
                                    }
                                }
                                else
                                {
                                    if (!Directory.Exists(Environment.CurrentDirectory + "/bcz/" + keyname + constant[i] + keysuffixes[k1]))
                                    {
                                        key.Add(keyname + constant[i] + keysuffixes[k1]);
                                    }
                                }
                                // At the last character of the prefix pass, i is set to -1 and pass
                                // to 1. The loop's own i++ then restarts it at 0 for the suffix
                                // pass. For "new" this gives 36 + 36 = 72 candidates per suffix.
                                if (i == constant.Count - 1 && pass == 0)
                                {
                                    i = -1;
                                    pass = 1;
                                }

                            }
                            break;
                        case 2:// 补2位，即abnew.cn or newab.cn
                            key = new List<string>();
                            for (int i = 0; i < constant.Count; i++)
                            {
                                // pass is reset for every i, so each first character gets its own
                                // prefix pass and then its own suffix pass over j. That makes 36 ×
                                // (36 + 36) = 2592 names per suffix.
                                pass = 0;
                                for (int j = 0; j < constant.Count; j++)
                                {
                                    if (pass == 0)
                                    {
                                        if (!Directory.Exists(Environment.CurrentDirectory + "/bcz/" + constant[i] + constant[j] + keyname + keysuffixes[k1]))
                                        {
                                            key.Add(constant[i] + constant[j] + keyname + keysuffixes[k1]);
                                        }
                                    }
                                    else
                                    {
                                        if (!Directory.Exists(Environment.CurrentDirectory + "/bcz/" + keyname + constant[i] + constant[j] + keysuffixes[k1]))
                                        {
                                            key.Add(keyname + constant[i] + constant[j] + keysuffixes[k1]);
                                        }
                                    }
                                    if (j == constant.Count - 1 && pass == 0)
                                    {
                                        j = -1;
                                        pass = 1;
                                    }
                                }
                            }
                            break;
                        // Fills three characters, first all in front of the word and then all
                        // after it. When i, j and k all reach 35 during the prefix pass, i is set
                        // to −1 and pass to 1, so the outer i++ restarts the whole nest at 0 for
                        // the suffix pass. That gives 2 × 36³ = 93,312 candidates per suffix.
                        case 3:
                            key = new List<string>();
                            for (int i = 0; i < constant.Count; i++)
                            {
                                for (int j = 0; j < constant.Count; j++)
                                {
                                    for (int k = 0; k < constant.Count; k++)
                                    {
                                        if (pass == 0)
                                        {
                                            if (!Directory.Exists(Environment.CurrentDirectory + "/bcz/" + constant[i] + constant[j] + constant[k] + keyname + keysuffixes[k1]))
                                            {
                                                key.Add(constant[i] + constant[j] + constant[k] + keyname + keysuffixes[k1]);
                                            }
                                        }
                                        else
                                        {
                                            if (!Directory.Exists(Environment.CurrentDirectory + "/bcz/" + keyname + constant[i] + constant[j] + constant[k] + keysuffixes[k1]))
                                            {
                                                key.Add(keyname + constant[i] + constant[j] + constant[k] + keysuffixes[k1]);
                                            }
                                        }
                                        if (k == constant.Count - 1 && j == constant.Count - 1 && i == constant.Count - 1 && pass == 0)
                                        {
                                            i = -1;
                                            pass = 1;
                                        }
                                    }
                                }
                            }
                            break;
                        // Same as case 3 with a fourth nested character, restarting only after i,
                        // j, k and k2 all reach 35. That gives 2 × 36⁴ = 3,359,232 candidates per
                        // suffix, and each one gets its own thread below.
                        case 4:
                            key = new List<string>();
                            for (int i = 0; i < constant.Count; i++)
                            {
                                for (int j = 0; j < constant.Count; j++)
                                {
                                    for (int k = 0; k < constant.Count; k++)
                                    {
                                        for (int k2 = 0; k2 < constant.Count; k2++)
                                        {
                                            if (pass == 0)
                                            {
                                                if (!Directory.Exists(Environment.CurrentDirectory + "/bcz/" + constant[i] + constant[j] + constant[k] + constant[k2] + keyname + keysuffixes[k1]))
                                                {
                                                    key.Add(constant[i] + constant[j] + constant[k] + constant[k2] + keyname + keysuffixes[k1]);
                                                }
                                            }
                                            else
                                            {
                                                if (!Directory.Exists(Environment.CurrentDirectory + "/bcz/" + keyname + constant[i] + constant[j] + constant[k] + constant[k2] + keysuffixes[k1]))
                                                {
                                                    key.Add(keyname + constant[i] + constant[j] + constant[k] + constant[k2] + keysuffixes[k1]);
                                                }
                                            }
                                            if (k == constant.Count - 1 && j == constant.Count - 1 && i == constant.Count - 1 && k2 == constant.Count - 1 && pass == 0)
                                            {
                                                i = -1;
                                                pass = 1;
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                    }
                    // Printed after the whole list for this suffix is built, so for wide padding
                    // there is a long pause before this line appears.
                    Console.WriteLine("查找" + keysuffixes[k1] + "后缀中，查询到的会直接输出出来");

                    //多线程
                    for (int i = 0; i < key.Count; i++)
                    {
                        // One thread per candidate name. The name travels as the thread's start
                        // argument, which Calculate casts back to string.
                        Thread lookupThread = new Thread(Calculate);
                        lookupThread.Start(key[i]);//设置线程循环
                        threads.Add(lookupThread);
                        // Spaces out thread starts, and with them the API requests, by the
                        // ThreadTime setting.
                        Thread.Sleep(threadTime);
                    }
                }
            }
            //等待所有线程查找完毕
            foreach (Thread thread in threads)
            {
                // Waits for every lookup thread, across all suffixes, before printing the end
                // banner.
                thread.Join();
            }
           
            // The end banner is drawn on the status row, which by now sits below every "can
            // register" line.
            Console.SetCursorPosition(0, statusRow);
            Console.Write("--------------------查找完毕--------------------");
            Console.WriteLine("");
            Console.ReadLine();
        }


        /// <summary>
        /// Looks up one domain and records the answer. The domain is passed as object so that this
        /// method can be a thread start. A reply marked Available creates a cz folder and prints
        /// the first-year price. A reply with an Error whose message contains 请输入正确域名 prints 域名错误,
        /// and any other Error records nothing. A reply that is neither available nor has an Error
        /// creates the bcz folder that Main checks before it adds a name again.
        /// </summary>
        public static void Calculate(object domain)
        {
            string ym = (string)domain;
            lock (consoleLock)
            {
                // Redraws the single status line in place, so the name being checked replaces the
                // previous one instead of scrolling.
                Console.SetCursorPosition(0, statusRow);
                Console.Write("-----正在查找域名：" + ym + "中-----");
            }

            string apiurl = ConfigurationManager.AppSettings["ApiUrl"];
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // The form fields sent to the ApiUrl endpoint: the action name, the domain, a one-year
            // period and fixed request-source values.
            dic.Add("action", "CheckDomainAvailable");
            dic.Add("DomainName", ym);
            dic.Add("Period", "1");
            dic.Add("RequestFrom", "buy");
            dic.Add("sys_type", "1");
            apimodel obj = null;
            try
            {
                string response = Post(apiurl, dic);
                // Exceptions from Post and from deserializing the JSON are caught here, so obj
                // stays null and the check below reports the failure.
                obj = Newtonsoft.Json.JsonConvert.DeserializeObject<apimodel>(response);
            }
            catch (Exception)
            {
            }
            // A request that fails, or a reply with no result, prints 查询失败 and stores nothing.
            if (obj == null || obj.result == null)
            {
                Console.WriteLine(ym + "查询失败");
                return;
            }
            if (obj.result.Available)
            {
                //可以注册
                if (!Directory.Exists(Environment.CurrentDirectory + "/cz/" + ym))
                {
                    // The folder name is the full domain, such as anew.com. CreateDirectory also
                    // creates the cz parent on first use.
                    Directory.CreateDirectory(Environment.CurrentDirectory + "/cz/" + ym);
                }
                lock (consoleLock)
                {
                    Console.WriteLine(ym + "可以注册,第一年价格：" + obj.result.RealPrice);
                    // Moves the status row below the line just printed, so later status redraws do
                    // not overwrite this result.
                    statusRow += 1;
                }
            }
            else if (obj.result.Error != null)
            {
                //不能
                if (obj.result.Error.Message.Contains("请输入正确域名"))
                {
                    //域名异常
                    Console.WriteLine("域名错误");
                }
                else
                {

                    //已经检查过，不能注册

                }
            }
            else
            {
                // Records the name as taken. Main's Directory.Exists checks on bcz/<name> then
                // leave it out of later runs.
                Directory.CreateDirectory(Environment.CurrentDirectory + "/bcz/" + ym);
            }
        }

        /// <summary>
        /// Shapes for the JSON reply. The property names match the reply's field names, and
        /// Json.NET maps any field with no matching property to nothing.
        /// </summary>
        public class apimodel
        {
            public result result { get; set; }
        }
        public class result
        {
            public bool Available { get; set; }
            public decimal RealPrice { get; set; }

            public Error Error { get; set; }
        }
        public class Error
        {
            public string Code { get; set; }
            public string Message { get; set; }

        }
        /// <summary>
        /// Sends dic as a URL-encoded form body by POST and returns the whole response body as a
        /// UTF-8 string. Network errors and error status codes surface as exceptions from
        /// GetRequestStream or GetResponse, and the caller handles them.
        /// </summary>
        public static string Post(string url, Dictionary<string, string> dic)
        {
            string result = "";
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";

            #region 添加Post 参数
            // Joins the pairs as key=value with & between them, for example
            // action=CheckDomainAvailable&DomainName=anew.com, with the & added before every pair
            // except the first.
            StringBuilder builder = new StringBuilder();
            int i = 0;
            foreach (var item in dic)
            {
                if (i > 0)
                    builder.Append("&");
                builder.AppendFormat("{0}={1}", item.Key, item.Value);
                i++;
            }
            byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
            // ContentLength must be the byte count of the UTF-8 body, not the character count, or
            // the server reads a cut-off or overlong body.
            req.ContentLength = data.Length;
            using (Stream reqStream = req.GetRequestStream())
            {
                reqStream.Write(data, 0, data.Length);
                reqStream.Close();
            }
            #endregion
            HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
            Stream stream = resp.GetResponseStream();
            //获取响应内容
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                result = reader.ReadToEnd();
            }
            return result;
        }
    }
}
