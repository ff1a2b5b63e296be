/*
 * Runs the built console program end to end against the registrar process built from
 * stubs/DomainApi, then checks its console text and the folders it creates under cz and bcz in its
 * working folder. Registrar is an xUnit class fixture, so one registrar process serves every test
 * in ProgramTests and is killed after them. xUnit makes a new ProgramTests per test, so each test
 * gets fresh temporary program and scan folders, which Dispose deletes. Run copies the src build
 * output, points its config at the registrar and sets ThreadTime, then feeds the prompt answers
 * through standard input.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace ConsoleApp3.Tests
{
    /// <summary>
    /// Starts the registrar stand-in (stubs/DomainApi) on a free loopback port and stops it after the tests.
    /// </summary>
    public class Registrar : IDisposable
    {
        public int Port;
        Process api;

        public Registrar()
        {
            // Binding port 0 makes the system pick a free loopback port; it is released again so
            // the registrar can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add(ProgramTests.Bin("stubs/DomainApi") + "DomainApi.dll");
            start.ArgumentList.Add("http://127.0.0.1:" + Port + "/");
            api = Process.Start(start);
            // Polls the port every 100 ms until the registrar accepts a connection; the filter
            // lets the 301st SocketException escape, so after about 30 seconds the constructor
            // throws.
            for (int n = 0; ; n++)
            {
                try
                {
                    new TcpClient("127.0.0.1", Port).Dispose();
                    break;
                }
                catch (SocketException) when (n < 300)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            api.Kill();
        }
    }

    public class ProgramTests : IClassFixture<Registrar>, IDisposable
    {
        Registrar registrar;
        /// <summary>
        /// Field initializers run once per test instance, so no two tests share these folders.
        /// </summary>
        string program = Directory.CreateTempSubdirectory("program").FullName;
        string dir = Directory.CreateTempSubdirectory("scan").FullName;
        string output;
        int exitCode;

        public ProgramTests(Registrar registrar)
        {
            this.registrar = registrar;
        }

        public void Dispose()
        {
            Directory.Delete(program, true);
            Directory.Delete(dir, true);
        }

        public static string Bin(string project)
        {
            // Swaps the tests/Program.Tests part of this build folder for another project's path,
            // keeping the trailing separator and the same bin layout. For example,
            // .../tests/Program.Tests/bin/Debug/net8.0/ becomes .../src/bin/Debug/net8.0/.
            return AppContext.BaseDirectory.Replace(Path.Combine("tests", "Program.Tests"), project);
        }

        /// <summary>
        /// Runs a copy of the built program in a fresh folder, its ApiUrl pointed at the stand-in,
        /// and answers its prompts.
        /// </summary>
        void Run(string answers, string threadTime = "100", int port = 0)
        {
            foreach (string file in Directory.GetFiles(Bin("src")))
            {
                File.Copy(file, Path.Combine(program, Path.GetFileName(file)), true);
            }
            string config = Path.Combine(program, "Program.dll.config");
            string text = Regex.Replace(File.ReadAllText(config), "[a-z]+://[^/]+/", "http://127.0.0.1:" + (port == 0 ? registrar.Port : port) + "/");
            // ${1} puts back the matched attribute text so only the digits of ThreadTime change.
            File.WriteAllText(config, Regex.Replace(text, "(\"ThreadTime\" value=\")\\d+", "${1}" + threadTime));
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            start.ArgumentList.Add(Path.Combine(program, "Program.dll"));
            using (Process p = Process.Start(start))
            {
                p.StandardInput.Write(answers);
                // Closing standard input gives the program end of input if it asks more prompts
                // than the answers cover.
                p.StandardInput.Close();
                // Reading all output before WaitForExit keeps the program from blocking on a full
                // output pipe.
                output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                exitCode = p.ExitCode;
            }
        }

        string[] Folders(string name)
        {
            string path = Path.Combine(dir, name);
            return Directory.Exists(path) ? Directory.GetDirectories(path).Select(Path.GetFileName).ToArray() : new string[0];
        }

        [Fact]
        public void WrongSuffixChoiceIsRefused()
        {
            // The answers are the word, the name length and the suffix choice; 11 falls outside
            // the offered choices.
            Run("new\n4\n11\n");
            Assert.Contains("错误，请重试", output);
            Assert.Empty(Folders("cz").Concat(Folders("bcz")));
        }

        [Fact]
        public void FourCharacterWordIsLookedUpNowhere()
        {
            // The word already has the requested four characters, so there are no names to look
            // up.
            Run("bnew\n4\n1\n");
            Assert.Contains("查找完毕", output);
            Assert.DoesNotContain("后缀中", output);
            Assert.Empty(Folders("cz").Concat(Folders("bcz")));
        }

        [Fact]
        public void OneSuffixStoresFreeAndTakenNames()
        {
            // Choice 1 is .com. The registrar's registered.txt is expected to list anew.com, so it
            // lands in bcz, while new0.com is free at the .com price of 55.
            Run("new\n4\n1\n");
            Assert.Contains("new0.com可以注册,第一年价格：55", output);
            Assert.Contains("new0.com", Folders("cz"));
            Assert.Contains("anew.com", Folders("bcz"));
            Assert.DoesNotContain("anew.com可以注册", output);
        }

        [Fact]
        public void RegistrarNotAnsweringStoresNothing()
        {
            // 1号端口无人监听，每次查询都连不上
            Run("new\n4\n1\n", "0", 1);
            Assert.Equal(0, exitCode);
            Assert.Contains("new0.com查询失败", output);
            Assert.Contains("查找完毕", output);
            Assert.Empty(Folders("cz").Concat(Folders("bcz")));
        }

        [Fact]
        public void NameTakenBeforeIsNotAskedAgain()
        {
            // A folder already in bcz marks new0.com as taken, so the program neither prints nor
            // asks about it.
            Directory.CreateDirectory(Path.Combine(dir, "bcz", "new0.com"));
            Run("new\n4\n1\n");
            Assert.DoesNotContain("new0.com", output);
            Assert.DoesNotContain("new0.com", Folders("cz"));
            Assert.Contains("new1.com", Folders("bcz"));
        }

        [Fact]
        public void TypedSuffixIsAsked()
        {
            // Choice 10 makes the program read a suffix typed on the next line.
            Run("new\n4\n10\n.cn\n");
            Assert.Contains("new0.cn可以注册", output);
            Assert.Contains("new0.cn", Folders("cz"));
            Assert.Contains("cnew.cn", Folders("bcz"));
            Assert.All(Folders("cz").Concat(Folders("bcz")), name => Assert.EndsWith(".cn", name));
        }

        [Fact]
        public void TypedSuffixNotSoldIsAWrongName()
        {
            // The registrar sells no .abc names and refuses them as a wrong parameter, which the
            // program reports as 域名错误.
            Run("new\n4\n10\n.abc\n");
            Assert.Contains("域名错误", output);
            Assert.Empty(Folders("cz").Concat(Folders("bcz")));
        }

        [Fact]
        public void AllSuffixesAskTheirOwnNames()
        {
            Run("new\n4\n0\n", "0");
            Assert.Equal(0, exitCode);
            // Choice 0 runs every suffix the registrar prices, one 查找...后缀中 line each.
            Assert.Equal(9, Regex.Matches(output, "查找[.a-z]+后缀中").Count);
            string[] suffixes = { ".com", ".net", ".club", ".vip", ".top", ".xyz", ".icu", ".cn", ".net.cn" };
            string[] letters = "0123456789abcdefghijklmnopqrstuvwxyz".Select(c => c.ToString()).ToArray();
            // Each of the 36 characters goes before or after new, giving 72 names per suffix and
            // 648 in all. Comparing the sorted union of cz and bcz also fails if a name is stored
            // in both or is missing from both.
            var expected = suffixes.SelectMany(s => letters.SelectMany(c => new[] { c + "new" + s, "new" + c + s })).OrderBy(n => n);
            Assert.Equal(expected, Folders("cz").Concat(Folders("bcz")).OrderBy(n => n));
        }
    }
}
