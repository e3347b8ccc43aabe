using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace connOrca.Tests
{
    // The ORCA API stand-in of stubs/OrcaApi, on a free port of this machine.
    public sealed class OrcaStandIn : IDisposable
    {
        public const string Password = "orca123";
        public readonly string Port;
        private readonly Process process;

        public OrcaStandIn()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port.ToString();
            free.Stop();
            process = ProgramRun.Start(Path.Combine(AppContext.BaseDirectory, "OrcaApi.dll"), Port, Password);
            process.StandardOutput.ReadLine(); // listening
        }

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }

    public class JobTests : IClassFixture<OrcaStandIn>
    {
        private readonly OrcaStandIn orca;

        public JobTests(OrcaStandIn orca) => this.orca = orca;

        // settings.ini pointing at the stand-in, each value encrypted as PasswordEncoder.Decrypt reads it
        private string Settings(string password, string pad = "", string newline = "\n") =>
            "DB server IP=" + pad + Encrypt("127.0.0.1") + pad + newline +
            "DB server port=" + pad + Encrypt(orca.Port) + pad + newline +
            "Password=" + pad + Encrypt(password) + pad + newline;

        private static string Encrypt(string value)
        {
            using Aes aes = Aes.Create();
            // The UTF-8 bytes of the private constant are the key, so their count must be a valid
            // AES key size; the value is encrypted as UTF-16 with EncryptCbc's default PKCS7
            // padding.
            aes.Key = Constant("AesKey");
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.Unicode.GetBytes(value), Constant("AesIV")));
        }

        private static byte[] Constant(string name) => Encoding.UTF8.GetBytes((string)typeof(PasswordEncoder)
            .GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue());

        private string Run(string settings, params string[] args) => ProgramRun.Output(ProgramRun.Folder(settings), args);

        [Theory]
        [InlineData("4", "Patient Name:中島　翔平\nKana:ﾅｶｼﾞﾏ ｼｮｳﾍｲ\nBirth date:\nGender:1\n")]
        [InlineData("3", "Patient Name:後藤　美香\nKana:ｺﾞﾄｳ ﾐｶ\nBirth date:\nGender:0\n")]
        public void PatientById(string id, string expected)
        {
            Assert.Equal(expected, Run(Settings(OrcaStandIn.Password), id));
        }

        [Fact]
        public void SearchByName()
        {
            string settings = Settings(OrcaStandIn.Password);
            Assert.Equal("Patient ID:1\nPatient Name:山田　太郎\nPatient ID:2\nPatient Name:山田　花子\n", Run(settings, "/k", "山田"));
            // No match gives Api_Result 21 and an empty list, which the program turns into no
            // output at all.
            Assert.Equal("", Run(settings, "/k", "鈴木"));
            // a record with no birth date or sex is listed all the same
            Assert.Equal("Patient ID:6\nPatient Name:佐藤　健\n", Run(settings, "/k", "佐藤"));
        }

        [Theory]
        [InlineData("\r\n")]
        [InlineData("\n")]
        public void SettingsValuesPaddedWithSpaces(string newline)
        {
            // Each value is wrapped in a space, a tab and a full-width space, which the program
            // must ignore.
            Assert.StartsWith("Patient Name:山田　太郎\n", Run(Settings(OrcaStandIn.Password, " \t　", newline), "1"));
        }

        [Fact]
        public void WrongPasswordFindsNoPatient()
        {
            Assert.Equal("", Run(Settings("wrong"), "1"));
        }
    }
}
