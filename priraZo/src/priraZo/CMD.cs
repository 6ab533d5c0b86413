/*
 * Carries out document requests for a client and records each result in ResponseContent, as "+OK"
 * plus a message or "-ERR" plus a reason. The caller fills Form and sets Root, calls one handler,
 * and then reads ResponseContent. The template and open handlers do no Office work themselves:
 * they write the posted text to translation.txt and a JSON command to cmd.txt under Root. The
 * create, print and view handlers drive Word or Excel directly through COMObj's by-name calls.
 * They act only on files that getOfficeDocumentPath places inside the jaldedorOffice documents
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MSO;
using System.Diagnostics;
using WelroRa.URIResource;
using System.IO;
using System.Reflection;

namespace priraZo
{
    /// <summary>
    /// Holds one request's input in Form and its reply in ResponseContent. The reply stays "+OK"
    /// unless a handler calls Err or Msg.
    /// </summary>
    public class CMD
    {
        //
        // Members
        //

        //  文档目录
        public string _root = string.Empty;

        //  HTTP响应内容
        public string _responseContent = "+OK";

        //  Post 的数据
        public Dictionary<string, string> _form = new Dictionary<string, string>();

        //
        // Constructors
        // 

        public CMD()
        {
            //  获取文档目录
            string root = Environment.GetFolderPath(Environment.SpecialFolder.Personal).TrimEnd(new char[] { '\\' }) + "\\jaldedorApplet";
            _root = string.Format("{0}\\priraZo", root);
        }

        //
        // Properties
        // 

        /// <summary>
        /// 文档父目录
        /// </summary>
        public string Root
        {
            get { return _root; }
            // Set before calling a handler, since the template and open handlers build their file
            // paths from it each time.
            set { _root = value; }
        }

        /// <summary>
        /// Http响应结果
        /// </summary>
        public string ResponseContent
        {
            get { return _responseContent; }
            // Err and Msg both overwrite this value, so whichever is called last decides the
            // reply.
            set { _responseContent = value; }
        }

        /// <summary>
        /// Http Post数据
        /// </summary>
        public Dictionary<string, string> Form
        {
            get { return _form; }
            // Handlers index this dictionary directly, so a missing key such as "doc" or "name"
            // throws KeyNotFoundException.
            set { _form = value; }
        }

        //
        // Methods
        // 

        /// <summary>
        /// 错误
        /// </summary>
        /// <param name="error"></param>
        private void Err(string error)
        {
            // Err("x") leaves "-ERR x" and replaces any earlier reply.
            ResponseContent = string.Format("-ERR {0}", error);
        }

        /// <summary>
        /// 成果消息
        /// </summary>
        /// <param name="message"></param>
        private void Msg(string message)
        {
            // A filename "a.docx" gives "+OK a.docx".
            ResponseContent = string.Format("+OK {0}", message);
        }

        /// <summary>
        /// excel模板
        /// </summary>
        private void exceldocument_post()
        {
            // Checked first, so nothing is written to disk when Office is absent.
            if (!OfficeOperator.IsInstall())
            {
                Err("Microsoft Office 未安装 !");
                return;
            }

            string translationPath = Root + "\\translation.txt";
            // The posted "doc" text is written unchanged and overwrites any earlier
            // translation.txt. The command below names this file by its full path.
            File.WriteAllText(translationPath, Form["doc"], Encoding.UTF8);

            //  封装命令
            JsonData cmd = new JsonData();
            cmd.SetJsonType(JsonType.Object);
            cmd["cmd"] = new JsonData("excel_template");
            cmd["file"] = new JsonData(translationPath);

            string cmdpath = Root + "\\cmd.txt";
            // cmd.txt is overwritten on every call, so only the latest command is kept. It is
            // written after translation.txt, so the file it names already holds the new text.
            File.WriteAllText(cmdpath, cmd.ToJson(), Encoding.UTF8);
        }

        /// <summary>
        /// word模板
        /// </summary>
        private void worddocument_post()
        {
            if (!OfficeOperator.IsInstall())
            {
                Err("Microsoft Office 未安装 !");
                return;
            }

            string translationPath = Root + "\\translation.txt";
            File.WriteAllText(translationPath, Form["doc"], Encoding.UTF8);

            //  封装命令
            JsonData cmd = new JsonData();
            cmd.SetJsonType(JsonType.Object);
            // Differs from the Excel template handler only in this command name.
            cmd["cmd"] = new JsonData("word_template");
            cmd["file"] = new JsonData(translationPath);

            string cmdpath = Root + "\\cmd.txt";
            File.WriteAllText(cmdpath, cmd.ToJson(), Encoding.UTF8);
        }

        /// <summary>
        /// 打开文件
        /// </summary>
        private void open_post()
        {
            if (!OfficeOperator.IsInstall())
            {
                Err("Microsoft Office 未安装 !");
                return;
            }

            JsonData cmd = new JsonData();
            cmd.SetJsonType(JsonType.Object);
            cmd["cmd"] = new JsonData("officeopen");
            // Unlike the template handlers, no translation.txt is written; the command carries
            // only the posted name as given.
            cmd["name"] = new JsonData(Form["name"]);

            string cmdpath = Root + "\\cmd.txt";
            File.WriteAllText(cmdpath, cmd.ToJson(), Encoding.UTF8);
        }

        /// <summary>
        /// office文档存放的目录
        /// </summary>
        /// <returns></returns>
        private string getOfficeDocumentFolder()
        {
            //  获取文档目录
            string docfolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal).TrimEnd(new char[] { '/', '\\' });
            // Lives in the same Personal folder as Root, but directly under it. It is created on
            // demand, so later GetFiles and WriteAllBytes calls find it.
            docfolder = string.Format("{0}\\jaldedorOffice", docfolder);
            if (!Directory.Exists(docfolder)) Directory.CreateDirectory(docfolder);
            return docfolder;
        }

        /// <summary>
        /// office文档目录下的文件路径
        /// </summary>
        /// <param name="filename"></param>
        /// <returns>不在文档目录内时返回 null</returns>
        private string getOfficeDocumentPath(string filename)
        {
            // The trailing separator keeps the prefix check from accepting a sibling folder such
            // as "jaldedorOffice2\a.docx", which shares the text "jaldedorOffice" but lies outside
            // the documents folder. It is the system's own separator, as GetFullPath writes it.
            string folder = Path.GetFullPath(getOfficeDocumentFolder()).TrimEnd(new char[] { '/', '\\' }) + Path.DirectorySeparatorChar;
            // Combine and then GetFullPath resolve ".." segments, so "..\x.docx" turns into the
            // Personal folder's x.docx and fails the prefix test below, giving null. A rooted
            // filename replaces the folder in Combine and is accepted only if it lies inside the
            // folder.
            string filepath = Path.GetFullPath(Path.Combine(folder, filename));
            // Case is ignored because Windows paths are case-insensitive.
            if (!filepath.StartsWith(folder, StringComparison.OrdinalIgnoreCase)) return null;
            return filepath;
        }

        /// <summary>
        /// 创建文档
        /// </summary>
        private void officedocument_post()
        {
            //  判断是否安装了Office组件
            if (!OfficeOperator.IsInstall())
            {
                Err("Microsoft Office 未安装 !");
                return;
            }

            // Missing keys in the posted JSON ("type", "filename", "Template", "Translation") make
            // the model lookups fail with an exception, which the server answers with -ERR and
            // the exception's message.
            JsonData model = JsonMapper.ToObject(Form["doc"]);
            string type = model["type"].ToString();
            bool isWord = type.Equals("word", StringComparison.OrdinalIgnoreCase);
            // Any other type returns with ResponseContent still "+OK" and nothing written.
            if (!isWord && !type.Equals("excel", StringComparison.OrdinalIgnoreCase)) return;

            // Validated before any bytes are decoded or written.
            string filepath = getOfficeDocumentPath(model["filename"].ToString());
            if (filepath == null)
            {
                Err("无效的文件名 !");
                return;
            }
            // "Template" holds the file content in base64. Invalid base64 throws FormatException
            // before the file is written.
            byte[] data = Convert.FromBase64String(model["Template"].ToString());

            //  存储文件
            File.WriteAllBytes(filepath, data);

            if (isWord)
            {
                //  Word实例
                COMObj word = new COMObj(Activator.CreateInstance(Type.GetTypeFromProgID("word.application")));
                // The finally quits Word even when a replacement or the save throws, so the
                // instance started here doesn't keep running.
                try
                {
                    //  获得Documents对象
                    COMObj doc = new COMObj(word.getProperty("Documents"));
                    //  获得活动Document对象
                    doc.invokeMethod("Open", filepath);
                    // The newly opened document is taken to be the active one.
                    COMObj wd = new COMObj(word.getProperty("ActiveDocument"));
                    COMObj range = new COMObj(wd.getProperty("Content"));
                    COMObj find = new COMObj(range.getProperty("Find"));
                    JsonData translation = model["Translation"];
                    for (int i = 0; i < translation.Count; i++)
                    {
                        object tag = translation[i]["TAG"].ToString();
                        object tagv = translation[i]["TAGV"].ToString();
                        // Positional Find.Execute arguments: match case and whole word on,
                        // wildcards and word forms off, then TAGV as the replacement and 2 for
                        // replace all. Pairs apply in array order, so if the first pair's TAGV
                        // contains a later TAG, that text is replaced again.
                        find.invokeMethod("Execute", tag, true, true, false, false, false, Missing.Value, Missing.Value, Missing.Value, tagv, 2);
                    }
                    //  保存
                    wd.invokeMethod("Save");
                    Msg(model["filename"].ToString());
                }
                finally
                {
                    // The false means do not save changes. The Save above is what keeps the edits,
                    // and after an exception the edits are dropped.
                    word.invokeMethod("Quit", false);
                }
            }
            else
            {
                //  Excel实例
                COMObj excel = new COMObj(Activator.CreateInstance(Type.GetTypeFromProgID("excel.application")));
                try
                {
                    COMObj books = new COMObj(excel.getProperty("Workbooks"));
                    books.invokeMethod("Open", filepath);
                    COMObj book = new COMObj(excel.getProperty("ActiveWorkbook"));
                    COMObj sheets = new COMObj(book.getProperty("Worksheets"));
                    // Read once before the loop. Worksheets are numbered from 1 in COM, hence s
                    // runs from 1 to count.
                    int count = int.Parse(sheets.getProperty("Count").ToString());
                    JsonData translation = model["Translation"];
                    // As in Word, replacements run in array order, on every worksheet.
                    for (int i = 0; i < translation.Count; i++)
                    {
                        object tag = translation[i]["TAG"].ToString();
                        object tagv = translation[i]["TAGV"].ToString();
                        for (int s = 1; s <= count; s++)
                        {
                            // The sheet number reaches Item as a property argument through
                            // getProperty's args.
                            COMObj sheet = new COMObj(sheets.getProperty("Item", s));
                            COMObj cells = new COMObj(sheet.getProperty("Cells"));
                            // Only What and Replacement are passed; the other match options are
                            // left to Excel.
                            cells.invokeMethod("Replace", tag, tagv);
                        }
                    }
                    //  保存
                    book.invokeMethod("Save");
                    Msg(model["filename"].ToString());
                }
                finally
                {
                    // Asks the started Excel to close whether or not the save succeeded.
                    excel.invokeMethod("Quit");
                }
            }
        }

        /// <summary>
        /// Deletes each file directly inside the documents folder and leaves subfolders alone. It
        /// stops at the first file that can't be deleted and names it in -ERR, so the files after
        /// it remain. An empty folder leaves "+OK". No Office check is needed here.
        /// </summary>
        private void officedocument_delete()
        {
            string[] filelist = Directory.GetFiles(getOfficeDocumentFolder(), "*.*", SearchOption.TopDirectoryOnly);
            foreach (string file in filelist)
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                    Err(string.Format("无法删除 {0} !", file));
                    return;
                }
            }
        }

        /// <summary>
        /// Needs no Office install, only the folder, which getOfficeDocumentFolder creates if it is
        /// missing.
        /// </summary>
        private void openOfficeFolder_post()
        {
            // This opens Explorer on the folder and does not wait for it to close. The folder is
            // quoted, so that it reaches Explorer whole, spaces and backslashes included.
            Process.Start("explorer.exe", string.Format("\"{0}\"", getOfficeDocumentFolder()));
        }

        /// <summary>
        /// Runs the same checks as officedocument_post, but the file must already exist in the
        /// documents folder; nothing is written.
        /// </summary>
        private void print_post()
        {
            //  判断是否安装了Office组件
            if (!OfficeOperator.IsInstall())
            {
                Err("Microsoft Office 未安装 !");
                return;
            }

            JsonData model = JsonMapper.ToObject(Form["doc"]);
            string type = model["type"].ToString();
            bool isWord = type.Equals("word", StringComparison.OrdinalIgnoreCase);
            if (!isWord && !type.Equals("excel", StringComparison.OrdinalIgnoreCase)) return;

            string filepath = getOfficeDocumentPath(model["filename"].ToString());
            if (filepath == null)
            {
                Err("无效的文件名 !");
                return;
            }

            if (isWord)
            {
                //  Word实例
                COMObj word = new COMObj(Activator.CreateInstance(Type.GetTypeFromProgID("word.application")));
                try
                {
                    //  获得Documents对象
                    COMObj doc = new COMObj(word.getProperty("Documents"));
                    //  获得活动Document对象
                    doc.invokeMethod("Open", filepath);
                    COMObj wd = new COMObj(word.getProperty("ActiveDocument"));
                    // Background false: PrintOut returns once the job is spooled, so Quit below
                    // doesn't cancel it.
                    wd.invokeMethod("PrintOut", false);
                }
                finally
                {
                    // Saving isn't needed, since the document was only printed.
                    word.invokeMethod("Quit", false);
                }
            }
            else
            {
                //  Excel实例
                COMObj excel = new COMObj(Activator.CreateInstance(Type.GetTypeFromProgID("excel.application")));
                try
                {
                    COMObj books = new COMObj(excel.getProperty("Workbooks"));
                    books.invokeMethod("Open", filepath);
                    COMObj book = new COMObj(excel.getProperty("ActiveWorkbook"));
                    book.invokeMethod("PrintOut");
                }
                finally
                {
                    // Runs after printing or after a failure in opening or printing.
                    excel.invokeMethod("Quit");
                }
            }
        }

        /// <summary>
        /// Unlike the create and print handlers, nothing is quit or released here. The Office
        /// instance stays running with the document open for the user.
        /// </summary>
        private void view_post()
        {
            //  判断是否安装了Office组件
            if (!OfficeOperator.IsInstall())
            {
                Err("Microsoft Office 未安装 !");
                return;
            }

            JsonData model = JsonMapper.ToObject(Form["doc"]);
            string type = model["type"].ToString();
            bool isWord = type.Equals("word", StringComparison.OrdinalIgnoreCase);
            if (!isWord && !type.Equals("excel", StringComparison.OrdinalIgnoreCase)) return;

            string filepath = getOfficeDocumentPath(model["filename"].ToString());
            if (filepath == null)
            {
                Err("无效的文件名 !");
                return;
            }

            if (isWord)
            {
                //  Word实例
                COMObj word = new COMObj(Activator.CreateInstance(Type.GetTypeFromProgID("word.application")));
                // Made visible because this instance is left running for the user rather than
                // quit.
                word.setProperty("Visible", true);
                //  获得Documents对象
                COMObj doc = new COMObj(word.getProperty("Documents"));
                doc.invokeMethod("Open", filepath);
            }
            else
            {
                //  Excel实例, left running and visible like Word
                COMObj excel = new COMObj(Activator.CreateInstance(Type.GetTypeFromProgID("excel.application")));
                // Made visible like Word, since no Quit follows.
                excel.setProperty("Visible", true);
                COMObj books = new COMObj(excel.getProperty("Workbooks"));
                books.invokeMethod("Open", filepath);
            }
        }

        /// <summary>
        /// 验证是否安装Office组件
        /// </summary>
        private void verifyoffice_post()
        {
            //  判断是否安装了Office组件
            if(!OfficeOperator.IsInstall()) Err("Microsoft Office 未安装 !");
        }
    }
}
