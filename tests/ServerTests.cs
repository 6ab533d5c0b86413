/*
 * Tests an HTTP server fixture by sending requests to named paths and checking the "+OK" or "-ERR"
 * text it answers, along with the files it writes under server.Home. Through IClassFixture, one
 * Server is shared by every test in the class, so files and folders made by one test stay on disk
 * for the others. Requests carry an optional form field, usually a JSON document named "doc".
 * Unknown routes surface as a WebException instead of an answer string.
 */
using System;
using System.IO;
using System.Net;
using WelroRa.URIResource;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs of CMD.cs, sent to priraZo over HTTP. Mono has no COM, so a request that reaches
    /// the Word or Excel step answers with Mono's message for it.
    /// </summary>
    public class ServerTests : IClassFixture<Server>
    {
        /// <summary>
        /// Getting this answer shows that a request passed filename validation and reached the last
        /// step.
        /// </summary>
        private const string NoCOM = "-ERR Unmanaged activation is not supported";
        private readonly Server server;

        public ServerTests(Server server)
        {
            this.server = server;
        }

        /// <summary>
        /// Documents("") gives the folder itself, which the delete test uses to create and list it.
        /// </summary>
        private string Documents(string file)
        {
            return Path.Combine(server.Home, "jaldedorOffice", file);
        }

        [Fact]
        public void VerifyOffice_AnswersByTheRegistry()
        {
            Assert.Equal("+OK", server.Send("POST", "verifyoffice"));
            // A Server built with false answers with the not-installed message, and the using
            // block disposes it right after the one assertion.
            using (Server none = new Server(false))
                Assert.Equal("-ERR Microsoft Office 未安装 !", none.Send("POST", "verifyoffice"));
        }

        [Theory]
        [InlineData("worddocument", "word_template")]
        [InlineData("exceldocument", "excel_template")]
        public void Template_WritesTranslationAndCommand(string path, string command)
        {
            // The value holds non-ASCII text, "&" and "+", so the exact-match check below shows
            // the body survives form encoding unchanged.
            Assert.Equal("+OK", server.Send("POST", path, "doc", "{\"a\":\"汉字 & +\"}"));

            string root = Path.Combine(server.Home, "jaldedorApplet", "priraZo");
            Assert.Equal("{\"a\":\"汉字 & +\"}", File.ReadAllText(Path.Combine(root, "translation.txt")));
            JsonData cmd = JsonMapper.ToObject(File.ReadAllText(Path.Combine(root, "cmd.txt")));
            Assert.Equal(command, cmd["cmd"].ToString());
            // The path is expected with backslash separators whatever separator Home itself uses.
            Assert.Equal(server.Home + "\\jaldedorApplet\\priraZo\\translation.txt", cmd["file"].ToString());
        }

        [Fact]
        public void Open_WritesCommand_OrAnswersTheHandlersError()
        {
            Assert.Equal("+OK", server.Send("POST", "open", "name", "报告.docx"));
            JsonData cmd = JsonMapper.ToObject(File.ReadAllText(Path.Combine(server.Home, "jaldedorApplet", "priraZo", "cmd.txt")));
            // ToJson compares the whole object, so cmd.txt must hold exactly these two keys in
            // this order.
            Assert.Equal("{\"cmd\":\"officeopen\",\"name\":\"报告.docx\"}", cmd.ToJson());

            // Without the name field, the handler's KeyNotFoundException message comes back as
            // -ERR text rather than an HTTP error.
            Assert.Equal("-ERR The given key 'name' was not present in the dictionary.", server.Send("POST", "open"));
        }

        [Theory]
        [InlineData("word", "report.docx")]
        [InlineData("excel", "sheet.xlsx")]
        public void OfficeDocument_StoresTheTemplateInTheDocumentsFolder(string type, string filename)
        {
            string doc = "{\"type\":\"" + type + "\",\"filename\":\"{0}\",\"Template\":\"AP8B\",\"Translation\":[{\"TAG\":\"#a\",\"TAGV\":\"b\"}]}";

            // In C# the source "..\\\\" is the JSON text ..\\, which parses to ..\, a
            // parent-directory prefix that must be refused before anything is written.
            Assert.Equal("-ERR 无效的文件名 !", server.Send("POST", "officedocument", "doc", doc.Replace("{0}", "..\\\\" + filename)));
            Assert.False(File.Exists(Path.Combine(server.Home, filename)));

            // A valid name is stored in the documents folder before the Office step fails, so the
            // file exists even though the answer is an error.
            Assert.Equal(NoCOM, server.Send("POST", "officedocument", "doc", doc.Replace("{0}", filename)));
            Assert.Equal(new byte[] { 0, 255, 1 }, File.ReadAllBytes(Documents(filename)));

            // A document with only a type gets some error; only the prefix is checked.
            Assert.StartsWith("-ERR ", server.Send("POST", "officedocument", "doc", "{\"type\":\"" + type + "\"}"));
        }

        [Fact]
        public void DeleteOfficeDocument_RemovesTheDocuments()
        {
            // CreateDirectory does nothing if the folder exists, so this works in any test order.
            Directory.CreateDirectory(Documents(""));
            File.WriteAllText(Documents("a.docx"), "a");
            File.WriteAllText(Documents("b.xlsx"), "b");

            Assert.Equal("+OK", server.Send("DELETE", "officedocument"));
            Assert.Empty(Directory.GetFiles(Documents("")));
        }

        [Fact]
        public void OpenOfficeFolder_StartsExplorerOnTheFolder()
        {
            Assert.Equal("+OK", server.Send("POST", "openofficefolder"));
            // Polls the fixture's output for the line that the explorer.exe call produces.
            Assert.True(server.WaitForOutput("explorer.exe: " + server.Home + "\\jaldedorOffice"));
        }

        [Theory]
        [InlineData("print", "word", "report.docx")]
        [InlineData("view", "word", "report.docx")]
        [InlineData("print", "excel", "sheet.xlsx")]
        [InlineData("view", "excel", "sheet.xlsx")]
        public void PrintAndView_CheckTheFilenameAndReachOffice(string path, string type, string filename)
        {
            string doc = "{\"type\":\"" + type + "\",\"filename\":\"{0}\"}";

            Assert.Equal("-ERR 无效的文件名 !", server.Send("POST", path, "doc", doc.Replace("{0}", "/etc/" + filename)));
            Assert.Equal(NoCOM, server.Send("POST", path, "doc", doc.Replace("{0}", filename)));
        }

        [Fact]
        public void UnknownPathOrMethod_Answers404()
        {
            foreach (string method in new string[] { "POST", "PUT" })
            {
                // POST to an unknown path and PUT to a known one both give 404, so a route needs
                // both method and path to match.
                WebException error = Assert.Throws<WebException>(() => server.Send(method, method == "POST" ? "nothing" : "verifyoffice"));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
            }
        }
    }
}
