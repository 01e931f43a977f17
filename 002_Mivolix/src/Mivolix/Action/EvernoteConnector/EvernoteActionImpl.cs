/*
 * Sends queued files to an external note tool by running the ENScript executable found through the
 * App Paths registry key, and keeps its own settings as XML. Callers queue files with AddFile;
 * DoAction then launches one createNote process per file, reports percentage progress, and empties
 * the queue afterwards. GetNotebooks runs the same executable with listNotebooks to fetch the
 * names that can be used for NoteBook. ReadXml and WriteXml define the XML form that Save writes
 * and ActionFactory reads back; only Name, NoteBook and Id are kept.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Mivolix.Action.EvernoteConnector
{
[XmlRoot("EvernoteAction")]
public class EvernoteActionImpl : IXmlSerializable, IAction
{
    private bool shouldCancel = false;
    /// <summary>
    /// Registry path under HKEY_LOCAL_MACHINE whose default value holds the full path of
    /// ENScript.exe; IsActionValid, DoAction and GetNotebooks all open it.
    /// </summary>
    private const string ENScriptKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\ENScript.exe";
    /// <summary>
    /// Files queued by AddFile; DoAction replaces it with a fresh list in its finally block, so a
    /// batch is sent at most once whether or not it succeeds.
    /// </summary>
    private List<IFileInfo> sendFiles = new List<IFileInfo>();

    /// <summary>
    /// Each new instance gets a fresh Id; when XmlSerializer creates the object this constructor
    /// runs first and ReadXml then overwrites Id, Name and NoteBook with the values found in the
    /// file. NoteBook starts empty, which makes DoAction omit the /n switch.
    /// </summary>
    public EvernoteActionImpl()
    {
        Id = Guid.NewGuid();
        NoteBook = string.Empty;
    }

    public XmlSchema GetSchema() { return null; }

    /// <summary>
    /// Registers one handler per known child element and lets ParseTree walk the children of the
    /// EvernoteAction element; elements without a handler are skipped, so element order in the file
    /// does not matter.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        Dictionary<string, XmlElementFoundEventHandler> readerDictionary = new Dictionary<string, XmlElementFoundEventHandler>();

        readerDictionary.Add("Version", delegate
        {
            // Reads the version text, then skips the rest of the element so the reader ends past
            // it, as ParseTree needs from every handler.
            reader.ReadStartElement();
            Version ver = new Version(reader.ReadString());
            SerializationUtility.SkipElement(reader);
        });

        readerDictionary.Add("Name", delegate
        {
            this.Name = reader.ReadElementContentAsString();
        });

        readerDictionary.Add("Id", delegate
        {
            // Expects text the Guid constructor accepts, such as the "D" form WriteXml writes;
            // other text throws FormatException.
            this.Id = new Guid(reader.ReadElementContentAsString());
        });

        readerDictionary.Add("NoteBook", delegate
        {
            this.NoteBook = reader.ReadElementContentAsString();
        });

        SerializationUtility.ParseTree(reader, readerDictionary, "EvernoteAction");
    }

    #region IXmlSerializable イベント

    /// <summary>
    /// Writes only the child elements; the EvernoteAction root comes from the XmlRoot attribute
    /// through XmlSerializer. A null writer writes nothing.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
        if (writer == null)
        {
            return;
        }

        writer.WriteElementString("Version", "1.0");
        writer.WriteElementString("Name", this.Name);
        writer.WriteElementString("NoteBook", this.NoteBook);
        // The "D" format is 32 hex digits in hyphen-separated groups, which ReadXml parses back.
        writer.WriteElementString("Id", this.Id.ToString("D"));
    }
    #endregion

    #region IAction イベント

    public Guid TypeId
    {
        // Same GUID as ActionFactory.evernoteActionGuid, which is how a saved file of this action
        // is routed back to that factory.
        get { return new Guid("{F8F56EBC-FE66-4C52-925B-CB2F9115BCF6}"); }
    }

    public Guid Id { get; set; }

    public string Name { get; set; }

    public string NoteBook { get; set; }

    public void SetParameter(string name, object value)
    {
        // No parameter is accepted by name; every call throws.
        throw new NotSupportedException();
    }

    public void Save(string fileName)
    {
        // Creates or overwrites fileName with the XML from WriteXml; ActionFactory.Create reverses
        // this.
        XmlSerializer serializer = new XmlSerializer(typeof(EvernoteActionImpl));
        using (StreamWriter outStream = new StreamWriter(fileName))
        {
            serializer.Serialize(outStream, this);
        }
    }

    public bool IsActionValid
    {
        get
        {
            // True only when the App Paths key for ENScript.exe exists; any exception while
            // opening it also yields false.
            try
            {
                using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ENScriptKey))
                {
                    return key != null;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public void DoAction()
    {
        // An empty queue returns before the registry is touched.
        if (this.sendFiles.Count == 0)
        {
            return;
        }

        this.shouldCancel = false;
        try
        {
            using (RegistryKey keyPath = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ENScriptKey))
            {
                if (keyPath == null)
                {
                    throw new ActionException();
                }

                // One-based count of files handled, used for progress: with 3 files the events
                // report 1*100/3 = 33, then 66, then 100 by integer division.
                int sendCount = 1;

                foreach (IFileInfo file in sendFiles)
                {
                    // The key's unnamed default value is the executable's full path.
                    string softwarePath = (string)keyPath.GetValue("");

                    using (Process scan = new Process())
                    {
                        scan.StartInfo.FileName = softwarePath;

                        // The command line becomes createNote, an optional /n with the quoted
                        // notebook name, then /s with the quoted file path; both values pass
                        // through EscapeArgument so embedded quotes and trailing backslashes keep
                        // their meaning inside the quotes.
                        string arguments = "createNote ";

                        if (!string.IsNullOrEmpty(this.NoteBook))
                        {
                            arguments += "/n \"" + EscapeArgument(this.NoteBook) + "\" ";
                        }

                        arguments += "/s  \"" + EscapeArgument(file.FileName) + "\"";

                        ProcessStartInfo processStartInfo = new ProcessStartInfo(softwarePath, arguments)
                        {
                            WindowStyle = ProcessWindowStyle.Hidden,
                            CreateNoWindow = true,
                        };

                        // Replaces the StartInfo set up above, so any setting has to be made on
                        // processStartInfo or after this assignment.
                        scan.StartInfo = processStartInfo;
                        // Redirecting standard output and error requires UseShellExecute to be
                        // false.
                        scan.StartInfo.UseShellExecute = false;
                        scan.StartInfo.RedirectStandardOutput = true;
                        scan.StartInfo.RedirectStandardError = true;
                        scan.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
                        scan.ErrorDataReceived += new DataReceivedEventHandler(process_ErrorDataReceived);

                        scan.Start();

                        // Waits at most 3 seconds; a process still running after that is not
                        // stopped, and the loop moves on as if the file were done.
                        scan.WaitForExit(3000); //Evernoteのアップロード時間を制限

                        if (scan.HasExited)
                        {
                            // Only an exited process with a nonzero exit code raises the
                            // upload-failure ActionException, which ends the loop for the
                            // remaining files.
                            if (scan.ExitCode != 0)
                            {
                                string outputResult = scan.StandardOutput.ReadToEnd();
                                string errorResult = scan.StandardError.ReadToEnd();

                                throw new ActionException(EvernoteAction.Properties.Resources.Message_Error_UploadFail);
                            }
                        }
                    }

                    // Progress is raised after each file, including one still running after the
                    // timeout.
                    if (this.ProgressChanged != null)
                    {
                        ProgressChanged(this, new ProgressChangedEventArgs(sendCount * 100 / sendFiles.Count, null));
                    }

                    ++sendCount;
                }
            }
        }
        catch (Win32Exception) { return; }
        catch (SystemException) { return; }
        finally
        {
            // Runs on every exit path, including the throw for a missing registry key, so queued
            // files are dropped even when nothing was sent.
            this.sendFiles = new List<IFileInfo>();
        }
    }

    /// <summary>
    /// Escapes a value for placement between double quotes under the usual Windows command-line
    /// parsing rules: backslashes are counted and only doubled where a quote follows. Null or empty
    /// input gives an empty string, so the caller still emits an empty quoted pair.
    /// </summary>
    private static string EscapeArgument(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        StringBuilder builder = new StringBuilder();
        int backslashes = 0;

        foreach (char c in value)
        {
            if (c == '\\')
            {
                backslashes++;
            }
            else if (c == '"')
            {
                // A run of n backslashes before a quote becomes 2n+1 backslashes plus the quote,
                // so a\"b becomes a\\\"b.
                builder.Append('\\', backslashes * 2 + 1);
                builder.Append('"');
                backslashes = 0;
            }
            else
            {
                // Backslashes not followed by a quote are literal and copied unchanged, so
                // C:\dir\file stays as it is.
                builder.Append('\\', backslashes);
                builder.Append(c);
                backslashes = 0;
            }
        }

        // Trailing backslashes are doubled so they do not escape the closing quote the caller
        // adds: C:\dir\ becomes C:\dir\\.
        builder.Append('\\', backslashes * 2);

        return builder.ToString();
    }

    /// <summary>
    /// Runs ENScript.exe listNotebooks and returns one notebook name per output line; throws
    /// ActionException when the registry key is missing.
    /// </summary>
    public string[] GetNotebooks()
    {
        using (RegistryKey keyPath = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ENScriptKey))
        {
            if (keyPath == null)
            {
                throw new ActionException();
            }

            string softwarePath = (string)keyPath.GetValue("");

            using (Process scan = new Process())
            {
                scan.StartInfo.FileName = softwarePath;

                string arguments = "listNotebooks ";

                // Decodes the tool's standard output as UTF-8 rather than the default console
                // encoding.
                ProcessStartInfo processStartInfo = new ProcessStartInfo(softwarePath, arguments)
                {
                    StandardOutputEncoding = System.Text.Encoding.UTF8,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                };

                scan.StartInfo = processStartInfo;
                scan.StartInfo.UseShellExecute = false;
                scan.StartInfo.RedirectStandardOutput = true;
                scan.StartInfo.RedirectStandardError = true;
                scan.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
                scan.ErrorDataReceived += new DataReceivedEventHandler(process_ErrorDataReceived);

                scan.Start();

                // Waits up to 30 seconds, much longer than the per-file limit in DoAction.
                scan.WaitForExit(30000);

                if (scan.HasExited)
                {
                    int result = scan.ExitCode;
                    // Standard output is read whole only after the process has exited; the split
                    // drops empty lines, so no output gives an empty array.
                    string notebooksResult = scan.StandardOutput.ReadToEnd();

                    return notebooksResult.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    // On timeout the result is a single empty string rather than an empty array.
                    return new string[] { string.Empty };
                }

            }
        }
    }

    void process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
    {
        var data = e.Data;
    }

    void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
    {
        var data = e.Data;
    }

    public bool Cancel()
    {
        // Sets the flag and returns it, so the result is always true.
        this.shouldCancel = true;

        return shouldCancel;
    }

    public event ProgressChangedEventHandler ProgressChanged;

    /// <summary>
    /// Queues a file for the next DoAction call; nothing is sent until then.
    /// </summary>
    public void AddFile(IFileInfo fileInfo)
    {
        sendFiles.Add(fileInfo);
    }

    #endregion
}
}
