/*
 * Sends scanned files as Gmail messages through the Google APIs and keeps the action's recipients,
 * subject, body and recipient history in encrypted XML. LoginAsync runs OAuth authorization, keeps
 * the token in the nested EncryptedFileDataStore, and builds the Gmail and People services that
 * DoAction, GetAddressList and GetUserProfile depend on. A run is AddFile for each attachment,
 * then DoAction, which logs in if needed, splits the address fields, builds and sends a MIME
 * message, updates History and saves the settings file. Username must be set, as GetUserProfile
 * does, before DoAction, because it becomes the From address.
 */
using Mivolix.Action;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Json;
using Google.Apis.PeopleService.v1;
using Google.Apis.Util.Store;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Mivolix.DocumentCapture.Action
{
  [XmlRootAttribute("GmailAction")]
  public class GmailActionImpl : IAction, IXmlSerializable
  {
    private const string ApplicationName = "Mivolix ScanSmart";
    /// <summary>
    /// Relative to the roaming application data folder; GetCreadentialFilePath joins the two, and
    /// the result is used as a directory that holds token files, not as a single file.
    /// </summary>
    private const string TokenPath = @"Mivolix\ScanSmart\Gmail\token.json";
    /// <summary>
    /// Shared key for every EncryptUtility call in this class: the settings XML fields, each
    /// history entry, the embedded client secret and the stored OAuth tokens.
    /// </summary>
    private const string SEQUENCE = "ENCRYPTION_KEY_PLACEHOLDER";
    private const string AuthorizeUserName = "user";
    private GmailService gmailService;
    private PeopleServiceService peopleService;
    private UserCredential credential;
    /// <summary>
    /// Cancel may run on another thread while DoAction polls this flag, so it is volatile to make
    /// that write visible to the polling loop.
    /// </summary>
    private volatile bool cancelRequested = false;
    /// <summary>
    /// LoginAsync checks only the send scope; the contacts scope is checked separately in
    /// GetAddressList before contacts are listed.
    /// </summary>
    private string[] Scopes = { GmailService.Scope.GmailSend, PeopleServiceService.Scope.ContactsReadonly, PeopleServiceService.Scope.UserinfoProfile, PeopleServiceService.Scope.UserinfoEmail };

    public string Username { get; set; } = string.Empty;

    public string Address_To { get; set; } = string.Empty;

    public string Address_Cc { get; set; } = string.Empty;

    public string Address_Bcc { get; set; } = string.Empty;

    public List<string> History { get; set; } = new List<string>();

    public List<string> Contacts { get; set; } = new List<string>();

    /// <summary>
    /// Upper bound on History entries; AddHistory drops the oldest entry once the count goes past
    /// it.
    /// </summary>
    public int maxDisplayItemNum = 10;

    /// <summary>
    /// Replaced at the start of every DoAction, so its token covers one run, both the login and the
    /// send call.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

    /// <summary>
    /// Filled by AddFile and reset to an empty list when DoAction ends, whether the send succeeded
    /// or not, so files must be added again for each run.
    /// </summary>
    private List<IFileInfo> sendFiles = new List<IFileInfo>();

    /// <summary>
    /// Initialize an instance of the <see cref="GmailActionImpl"/> class.
    /// </summary>
    public GmailActionImpl()
    {
      Id = Guid.NewGuid();
    }

    /// <summary>
    /// Copy another GmailAction
    /// </summary>
    public GmailActionImpl(GmailActionImpl action)
    {
      // The copy keeps the same Id and shares the same History list object and gmailService, so
      // history changes through either instance are seen by both; Username, credential,
      // peopleService, Contacts and pending files are not copied.
      Name = action.Name;
      Id = action.Id;
      Address_To = action.Address_To;
      Address_Cc = action.Address_Cc;
      Address_Bcc = action.Address_Bcc;
      Subject = action.Subject;
      Body = action.Body;
      IsSaveSetting = action.IsSaveSetting;
      History = action.History;
      gmailService = action.gmailService;
    }

    public bool HasAccessToken
    {
      get
      {
        try
        {
          string path = GetCreadentialFilePath();
          // True when the token directory exists and holds at least one file; any exception from
          // the file system yields false instead of propagating.
          return Directory.Exists(path) && Directory.GetFiles(path, "*.*").Count() > 0;
        }
        catch { }
        return false;
      }
    }

    public bool IsLoggedIn
    {
      // Set by a successful LoginAsync and cleared by Logout or by a login whose granted scopes
      // lack the send scope.
      get => gmailService is not null;
    }

    /// <summary>
    /// LoginAsync sets this to true on entry and to false only when the send scope was not granted,
    /// so callers can tell that case apart from other login results.
    /// </summary>
    public bool IsNeedScopeGranted { get; set; }

    public string Subject { get; set; } = string.Empty;

    public string Body { get; set; } = string.Empty;

    public bool IsSaveSetting { get; set; }

    public event ProgressChangedEventHandler ProgressChanged;

    #region IAction 멤버

    /// <summary>
    /// Gets or sets a unique identifier of this action.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Gets or sets the name of this action.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets a unique identifier of this action.
    /// </summary>
    public Guid TypeId => new Guid("70C0DEC3-C041-453B-978C-84ADEB29561B");
    #endregion

    /// <summary>
    /// 添付ファイル追加
    /// </summary>
    /// <param name="fileInfo">添付ファイル情報</param>
    public void AddFile(IFileInfo fileInfo)
    {
      // Attachments accumulate here until the next DoAction sends them all in one message.
      sendFiles.Add(fileInfo);
    }

    /// <summary>
    /// Attempt to cancel the currently running action.
    /// </summary>
    /// <returns>
    /// true: Succeed,
    /// false: Failed
    /// </returns>
    public bool Cancel()
    {
      // Sets the flag polled by DoAction and cancels the current token source; it reports true
      // whatever state the run is in.
      cancelRequested = true;
      CancelTask();
      return true;
    }

    /// <summary>
    /// 実行部
    /// </summary>
    public void DoAction()
    {
      // Both are reset here, so a Cancel that arrives before DoAction starts has no effect on this
      // run.
      cancelRequested = false;
      cancellationTokenSource = new CancellationTokenSource();
      try
      {
        if (gmailService is null)
        {
          // The login runs on the thread pool while this thread polls every 100 ms, so a Cancel
          // can stop the wait and cancel the login's token.
          var loginResultTask = Task.Run(async delegate { await LoginAsync(cancellationTokenSource.Token); });
          while (!loginResultTask.IsCompleted)
          {
            Thread.Sleep(100);
            if (cancelRequested)
            {
              CancelTask();
              throw new OperationCanceledException();
            }
          }
        }
        int i = 0;
      if (cancelRequested)
      {
        CancelTask();
        throw new OperationCanceledException();
      }
      try
      {
        // A declined, failed or cancelled login leaves gmailService null, which ends up here as an
        // access failure.
        if (gmailService is null)
        {
          throw new UnauthorizedAccessException();
        }
        List<string> address_To = new(Address_To?.Replace(Environment.NewLine, "").Replace("\n", "").Replace(" ", "").Split(';'));
        List<string> address_Cc = new(Address_Cc?.Replace(Environment.NewLine, "").Replace("\n", "").Replace(" ", "").Split(';'));
        List<string> address_Bcc = new(Address_Bcc?.Replace(Environment.NewLine, "").Replace("\n", "").Replace(" ", "").Split(';'));
        address_To.RemoveAll(item => string.IsNullOrEmpty(item));
        address_Cc.RemoveAll(item => string.IsNullOrEmpty(item));
        address_Bcc.RemoveAll(item => string.IsNullOrEmpty(item));
        Message message = CreateGmailMessage(sendFiles, address_To, address_Cc, address_Bcc);
        SendGmail(message);
        // History is updated only after SendGmail returns, so a failed send adds no recipients.
        UpdateRecipientHistory(address_To, address_Cc, address_Bcc);
        // Without the save-settings option the fields are cleared before saving, so the next run
        // starts blank while History is still kept.
        if (!IsSaveSetting)
        {
          Address_To = string.Empty;
          Address_Cc = string.Empty;
          Address_Bcc = string.Empty;
          Subject = string.Empty;
          Body = string.Empty;
        }
        // Runs on every successful send, so the saved file always reflects the History update
        // above.
        Save(ScanManager.SpecialPath.GmailActionSettingPath());
        ProgressChanged?.Invoke(this, new ProgressChangedEventArgs((100 * i) / sendFiles.Count, null));
        i++;
      }
      catch (OperationCanceledException e)
      {
        throw e;
      }
      catch (Exception mainEx)
      {
        throw new ActionException(GmailAction.Properties.Resources.Message_EmailSendError + Environment.NewLine + " (" + mainEx.Message + ")", mainEx);
      }
      }
      catch (Exception ex)
      {
        // Every exception leaving the outer block, including the cancellation and the
        // ActionException built just above, is rewrapped here as an ActionException carrying only
        // the message text.
        throw new ActionException(ex.Message);
      }
      finally
      {
        sendFiles = new List<IFileInfo>();
      }
    }

    /// <summary>
    /// Media-Typeを取得する.
    /// </summary>
    /// <param name="extension">拡張子</param>
    /// <returns>Media-Type</returns>
    public string GetMediaType(string extension)
    {
      // Comparison ignores case, so ".Jpg" gives "image/jpeg"; an extension not listed gives an
      // empty string.
      if (string.Compare(extension, ".JPEG", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return "image/jpeg";
      }
      if (string.Compare(extension, ".JPG", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return "image/jpeg";
      }
      if (string.Compare(extension, ".JPE", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return "image/jpeg";
      }
      if (string.Compare(extension, ".BMP", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return "image/bmp";
      }
      if (string.Compare(extension, ".PNG", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return "image/png";
      }
      if (string.Compare(extension, ".TIFF", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return "image/tiff";
      }
      if (string.Compare(extension, ".TIF", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return "image/tiff";
      }
      if (string.Compare(extension, ".PDF", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return "application/pdf";
      }
      if (string.Compare(extension, ".DOCX", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
      }
      if (string.Compare(extension, ".XLSX", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
      }
      if (string.Compare(extension, ".PPTX", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return "application/vnd.openxmlformats-officedocument.presentationml.presentation";
      }
      return string.Empty;
    }

    /// <summary>
    ///  Create JSON Value data.
    /// </summary>
    /// <param name="filename">File Path</param>
    /// <returns>JSON formatted string.</returns>
    private string CreateAttachObject(string filename)
    {
      return JsonConvert.SerializeObject(new
      {
        OriginalFilename = filename,
        Mimetype = GetMediaType(Path.GetExtension(filename))
      });
    }

    /// <summary>
    /// Create MetaData for the uploaded file.
    /// </summary>
    /// <param name="i">Increase this value each time of the file upload.</param>
    /// <param name="attachObj">JSON formatted string.</param>
    /// <returns>A HTTP Body containing the MetaData.</returns>
    private static HttpContent CreateMetadata(int i, string attachObj)
    {
      return new StringContent(attachObj, Encoding.UTF8, "application/json")
      {
        Headers = {
                        ContentDisposition = new ContentDispositionHeaderValue("form-data")
                        {
                        Name = "file_metadata_" + (i + 1).ToString("D2", CultureInfo.InvariantCulture),
                        FileName = @"attachment.json"
                        }
                    }
      };
    }

    /// <summary>
    /// Create the file content for the uploaded file.
    /// </summary>
    /// <param name="filename">File Path</param>
    /// <param name="i">Increase this value each time of the file upload.</param>
    private static HttpContent CreateFileData(string filename, int i)
    {
      return new ByteArrayContent(File.ReadAllBytes(filename))
      {
        Headers = {
                        ContentType = new MediaTypeHeaderValue("image/jpeg") ,
                        ContentDisposition = new ContentDispositionHeaderValue("form-data")
                        {
                        Name = "file_content_" + (i + 1).ToString("D2", CultureInfo.InvariantCulture),
                        FileName = @"image" + (i > 0 ? i.ToString() : "") + ".jpg"
                        }
                    }
      };
    }

    /// <summary>
    /// XMLスキーマを取得する
    /// このメソッドは使用されない
    /// </summary>
    /// <returns>XmlSchema</returns>
    public XmlSchema GetSchema()
    {
      return null;
    }

    /// <summary>
    /// XMLから読み込む
    /// </summary>
    /// <param name="reader">XmlReader</param>
    public void ReadXml(XmlReader reader)
    {
      // Each handler is keyed by an element name and reads that element's content;
      // SerializationUtility.ParseTree is given the map and the root name GmailAction.
      var map = new Dictionary<string, XmlElementFoundEventHandler>();
      Version ver = new Version("1.0");
      // The version is read and kept in ver but no handler changes its behaviour by it.
      map.Add("Version", delegate ()
      {
        reader.ReadStartElement();
        ver = new Version(reader.ReadString());
        SerializationUtility.SkipElement(reader);
      });
      map.Add("Name", delegate ()
      {
        Name = reader.ReadElementContentAsString();
      });
      map.Add("Id", delegate ()
      {
        Id = new Guid(reader.ReadElementContentAsString());
      });
      map.Add("Address_To", delegate ()
      {
        Address_To = reader.ReadElementContentAsString();
        // An empty value stays empty; a value that fails to decrypt is kept as the stored text.
        if (Address_To.Length > 0)
        {
          try
          {
            Address_To = EncryptUtility.DecryptString(Address_To, SEQUENCE);
          }
          catch (CryptographicException)
          {
          }
        }
      });
      map.Add("Address_Cc", delegate ()
      {
        Address_Cc = reader.ReadElementContentAsString();
        if (Address_Cc.Length > 0)
        {
          try
          {
            Address_Cc = EncryptUtility.DecryptString(Address_Cc, SEQUENCE);
          }
          catch (CryptographicException)
          {
          }
        }
      });
      map.Add("Address_Bcc", delegate ()
      {
        Address_Bcc = reader.ReadElementContentAsString();
        if (Address_Bcc.Length > 0)
        {
          try
          {
            Address_Bcc = EncryptUtility.DecryptString(Address_Bcc, SEQUENCE);
          }
          catch (CryptographicException)
          {
          }
        }
      });
      // The subject is stored under the element name Title, matching WriteXml.
      map.Add("Title", delegate ()
      {
        Subject = reader.ReadElementContentAsString();
        if (Subject.Length > 0)
        {
          try
          {
            Subject = EncryptUtility.DecryptString(Subject, SEQUENCE);
          }
          catch (CryptographicException)
          {
          }
        }
      });
      map.Add("Body", delegate ()
      {
        Body = reader.ReadElementContentAsString();
        if (Body.Length > 0)
        {
          try
          {
            Body = EncryptUtility.DecryptString(Body, SEQUENCE);
          }
          catch (CryptographicException)
          {
          }
        }
      });
      map.Add("IsSaveSetting", delegate ()
      {
        IsSaveSetting = reader.ReadElementContentAsBoolean();
      });
      map.Add("History", delegate ()
      {
        // Each text node inside History is decrypted and appended to the existing list; entries
        // that fail to decrypt are dropped.
        reader.ReadStartElement();
        while (reader.Read())
        {
          if (reader.NodeType == XmlNodeType.Text)
          {
            try
            {
              var address = EncryptUtility.DecryptString(reader.Value, SEQUENCE);
              History.Add(address);
            }
            catch (CryptographicException)
            {
            }
          }
        }
      });
      SerializationUtility.ParseTree(reader, map, "GmailAction");
    }

    /// <summary>
    /// XMLへ保存する
    /// </summary>
    /// <param name="fileName">ファイル名</param>
    public void Save(string fileName)
    {
      // XmlSerializer calls WriteXml for this type, and the root element is named GmailAction by
      // the attribute on the class; the StreamWriter replaces any existing file.
      XmlSerializer serializer = new XmlSerializer(typeof(GmailActionImpl));
      using (StreamWriter writer = new StreamWriter(fileName))
      {
        serializer.Serialize(writer, this);
      }
    }

    /// <summary>
    /// SetParameterメソッド
    /// 値の設定に使用する
    /// DocumentCapture本体と仕様が変更する場合があるので、現時点未実装
    /// </summary>
    /// <param name="name">変更したいパラメータ名</param>
    /// <param name="value">変更する値</param>
    public void SetParameter(string name, object value)
    {
    }

    /// <summary>
    /// XMLへ書き込む（シリアライズ）
    /// </summary>
    /// <param name="writer">XMLストリームの書き込みを行う</param>
    public void WriteXml(XmlWriter writer)
    {
      if (writer == null)
      {
        return;
      }
      // Element names and order mirror the handlers in ReadXml, with Subject written as Title; a
      // null writer writes nothing.
      writer.WriteElementString("Version", "1.0");
      writer.WriteElementString("Name", Name);
      writer.WriteElementString("Id", Id.ToString("D"));
      // Addresses, subject and body are written encrypted with SEQUENCE, which ReadXml reverses.
      EncryptUtility.WriteEncodeTextToXml(writer, "Address_To", Address_To, SEQUENCE);
      EncryptUtility.WriteEncodeTextToXml(writer, "Address_Cc", Address_Cc, SEQUENCE);
      EncryptUtility.WriteEncodeTextToXml(writer, "Address_Bcc", Address_Bcc, SEQUENCE);
      EncryptUtility.WriteEncodeTextToXml(writer, "Title", Subject, SEQUENCE);
      EncryptUtility.WriteEncodeTextToXml(writer, "Body", Body, SEQUENCE);
      SerializationUtility.WriteBooleanElement(writer, "IsSaveSetting", IsSaveSetting);
      // Each history entry becomes its own encrypted Item element inside History.
      writer.WriteStartElement("History");
      foreach (var item in History)
      {
        EncryptUtility.WriteEncodeTextToXml(writer, "Item", item, SEQUENCE);
      }
      writer.WriteEndElement();
    }

    /// <summary>
    /// 送信メールアド履歴を更新する
    /// </summary>
    private void UpdateRecipientHistory(List<string> address_To, List<string> address_Cc, List<string> address_Bcc)
    {
      // The lists are reversed in place, then Bcc, Cc and To are added in that order, so To
      // addresses end up newest; for To "a;b" the reversed order adds b then a, leaving a last in
      // History.
      address_Bcc?.Reverse();
      address_Cc?.Reverse();
      address_To?.Reverse();
      foreach (var item in address_Bcc)
      {
        if (!History.Contains(item))
        {
          AddHistory(item);
        }
      }
      foreach (var item in address_Cc)
      {
        if (!History.Contains(item))
        {
          AddHistory(item);
        }
      }
      foreach (var item in address_To)
      {
        if (!History.Contains(item))
        {
          AddHistory(item);
        }
      }
    }

    private void AddHistory(string address)
    {
      History.Add(address);
      // New entries go to the end and the oldest is at index 0; with 10 entries and the default
      // limit, adding one gives 11, and index 0 is removed to get back to 10.
      if (History.Count > maxDisplayItemNum)
      {
        History.RemoveAt(0);
      }
    }

    /// <summary>
    /// 実施タスクをキャンセル
    /// </summary>
    private void CancelTask()
    {
      try
      {
        // Cancels only a source not already cancelled, and any exception from Cancel is ignored so
        // Cancel and DoAction can call this freely.
        if (cancellationTokenSource?.IsCancellationRequested == false)
        {
          cancellationTokenSource.Cancel();
        }
      }
      catch
      {
      }
    }

    private string GetCreadentialFilePath()
    {
      // Combines the roaming application data folder with TokenPath to make the full token
      // directory.
      return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), TokenPath);
    }
    public async Task<bool> LoginAsync(CancellationToken token)
    {
      IsNeedScopeGranted = true;
      // The client secret JSON is kept encrypted in the resources and is decrypted with SEQUENCE
      // before being handed to GoogleClientSecrets.
      string contents = EncryptUtility.DecryptString(GmailAction.Properties.Resources.CredentialJson, SEQUENCE);
      // Tokens are read from and written to the encrypted store under the key "user"; the passed
      // token lets DoAction cancel this call.
      credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
            GoogleClientSecrets.Load(new MemoryStream(Encoding.UTF8.GetBytes(contents))).Secrets,
            Scopes, AuthorizeUserName,
            token,
            new EncryptedFileDataStore(GetCreadentialFilePath(), true),
            null);
      // The granted scope string is space-separated; if it lacks the send scope, the token is
      // revoked, its stored file deleted and both services cleared, so IsLoggedIn becomes false.
      if (!(credential?.Token.Scope.Split(' ')).Contains(GmailService.Scope.GmailSend))
      {
        IsNeedScopeGranted = false;
        try
        {
          await credential?.RevokeTokenAsync(token);
        }
        catch
        {

        }
        await DeleteCredentialFile();
        credential = null;
        peopleService = null;
        gmailService = null;
        return false;
      }

      // Create Google People API service.
      peopleService = new PeopleServiceService(new Google.Apis.Services.BaseClientService.Initializer()
      {
        ApplicationName = ApplicationName,
        HttpClientInitializer = credential
      });

      // Create Gmail API service.
      gmailService = new GmailService(new Google.Apis.Services.BaseClientService.Initializer()
      {
        ApplicationName = ApplicationName,
        HttpClientInitializer = credential
      });
      // Both services share the same credential, so a revoke or sign-out affects both.
      return true;
    }

    public async Task Logout(CancellationToken token)
    {
      try
      {
        // Revoke failures, including a null credential, are ignored so the local state is always
        // cleared; the stored token file is left in place, and DeleteCredentialFile removes it.
        await credential?.RevokeTokenAsync(token);
      }
      catch
      {
      }
      credential = null;
      peopleService = null;
      gmailService = null;
    }

    public async Task DeleteCredentialFile()
    {
      try
      {
        string path = GetCreadentialFilePath();
        if (Directory.Exists(path) && Directory.GetFiles(path, "*.*").Count() > 0)
        {
          // The file removed is named by GenerateStoredKey, here
          // "Google.Apis.Auth.OAuth2.Responses.TokenResponse-user"; any error during deletion is
          // ignored.
          await new EncryptedFileDataStore(GetCreadentialFilePath(), true)?.DeleteAsync<TokenResponse>(AuthorizeUserName);
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// 連絡帳よりメールアドレス一覧を取得する
    /// </summary>
    public void GetAddressList()
    {
      // Contacts is cleared first, so it holds only the addresses from this call; it stays empty
      // when the contacts scope was not granted.
      Contacts.Clear();
      // Needs a credential from LoginAsync; the scope check prevents a contacts request that the
      // granted token could not satisfy.
      if (credential.Token.Scope.Split(' ').Contains(PeopleServiceService.Scope.ContactsReadonly))
      {
        PeopleResource.ConnectionsResource.ListRequest listRequest = peopleService.People.Connections.List("people/me");
        listRequest.PersonFields = "names,emailAddresses";
        var list = listRequest.Execute().Connections;
        if (list is not null)
        {
          foreach (var item in list)
          {
            foreach (var include in item.EmailAddresses)
            {
              // Addresses are de-duplicated across all contacts, so one address listed by two
              // people appears once.
              if (!Contacts.Contains(include.Value))
              {
                Contacts.Add(include.Value);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Gmail APIにログイン中アカウントのプロフィールを取得する
    /// Gmailでのスコープされていません、もしくは未ログインではAPIを実行しないようにすること
    /// 
    /// 403 Accessing insufficient scope.
    /// </summary>
    public void GetUserProfile()
    {
      try
      {
        PeopleResource.GetRequest request = peopleService.People.Get("people/me");
        request.PersonFields = "names,emailAddresses";
        var p = request.Execute();
        // The first email address of the signed-in account becomes Username, the From address used
        // by CreateGmailMessage.
        Username = p?.EmailAddresses?.First().Value ?? string.Empty;
      }
      catch (GoogleApiException ex)
      {
        // API errors, such as a 403 for insufficient scope, are shown to the user rather than
        // thrown, leaving Username unchanged.
        MessageBox.Show(ex.Message);
      }
    }

    /// <summary>
    /// Gmail送信用のメール情報を作成する
    /// </summary>
    private Message CreateGmailMessage(List<IFileInfo> files, List<string> address_To, List<string> address_Cc, List<string> address_Bcc)
    {
      MailMessage message = new MailMessage();
      // Username must hold a valid address here; MailAddress rejects an empty string.
      message.From = new MailAddress(Username);
      foreach (var item in address_To)
      {
        message.To.Add(new MailAddress(item));
      }
      foreach (var item in address_Cc)
      {
        message.CC.Add(new MailAddress(item));
      }
      foreach (var item in address_Bcc)
      {
        message.Bcc.Add(new MailAddress(item));
      }
      message.Subject = Subject;
      // When the UI culture maps to a legacy mail encoding, the body goes into a text/plain
      // alternate view in that encoding; otherwise it is set directly on the message.
      var encoding = GetMailEncoding();
      if (encoding is not null)
      {
        AddAltBody(encoding, message);
      }
      else
      {
        message.Body = Body;
      }

      // Each attachment is read from its FileName path.
      foreach (var item in files)
      {
        message.Attachments.Add(new Attachment(item.FileName));
      }

      // Convert to the necessary format and encoding.
      var mimeMessage = MimeKit.MimeMessage.CreateFromMailMessage(message);
      // MimeKit turns the MailMessage into MIME text, and the Gmail API takes that text
      // base64url-encoded in Raw.
      Message gmailMessage = new Message
      {
        Raw = Base64UrlEncode(mimeMessage.ToString())
      };
      return gmailMessage;
    }

    /// <summary>
    /// Gmailメール情報を送信する
    /// </summary>
    /// <param name="message">メール情報</param>
    public void SendGmail(Message message)
    {
      try
      {
        // The send blocks on Result, so any failure arrives wrapped, and the original exception is
        // the InnerException examined below.
        var result = gmailService.Users.Messages.Send(message, "me").ExecuteAsync(cancellationTokenSource.Token).Result;
      }
      catch (Exception mainEx)
      {
        // A cancelled request is turned into OperationCanceledException and a network failure into
        // a message asking the user to check the network; any other inner exception is rethrown as
        // is.
        if (mainEx.InnerException != null)
        {
          var inner = mainEx.InnerException;
          if (inner is TaskCanceledException)
          {
            throw new OperationCanceledException();
          }
          if (inner is HttpRequestException)
          {
            throw new Exception(GmailAction.Properties.Resources.ACTION_GMAIL_CONFIRMNETWORK);
          }
          throw inner;
        }
        throw mainEx;
      }
    }

    /// <summary>
    /// ベース64Urlエンコーディングを行う
    /// </summary>
    /// <param name="input">文字列</param>
    /// <returns>エンコード済み文字列</returns>
    private static string Base64UrlEncode(string input)
    {
      // Standard Base64 is made URL-safe by swapping + and / for - and _ and dropping the padding;
      // for example "a" encodes to "YQ==" and leaves as "YQ".
      return Convert.ToBase64String(Encoding.UTF8.GetBytes(input))
          .Replace('+', '-').Replace('/', '_').Replace("=", "");
    }
    private void AddAltBody(Encoding encoding, MailMessage message)
    {
      // Dot-stuffing: a newline is put in front so a leading dot is doubled too, each "\n."
      // becomes "\n..", and the added newline is removed; ".x\n.y" becomes "..x\n..y".
      string body = Body;
      body = "\n" + body;
      body = body.Replace("\n.", "\n..");
      body = body.Substring("\n".Length);
      AlternateView alternateView = AlternateView.CreateAlternateViewFromString(body, encoding, "text/plain");
      // The alternate view is declared with 7bit transfer encoding.
      alternateView.TransferEncoding = System.Net.Mime.TransferEncoding.SevenBit;
      message.AlternateViews.Add(alternateView);
    }

    private Encoding GetMailEncoding()
    {
      // Japanese, Russian and Korean are picked by the two-letter language code; for ja-JP it is
      // "ja", giving iso-2022-jp.
      string twoLetterISOLanguageName = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
      if (string.Compare(twoLetterISOLanguageName, "ja", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return Encoding.GetEncoding("iso-2022-jp");
      }
      if (string.Compare(twoLetterISOLanguageName, "ru", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return Encoding.GetEncoding("koi8-r");
      }
      if (string.Compare(twoLetterISOLanguageName, "ko", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return Encoding.GetEncoding("iso-2022-kr");
      }
      // Chinese is told apart by the Windows three-letter code, CHS for simplified and CHT for
      // traditional; any other culture returns null and the body is sent without an alternate
      // view.
      string threeLetterWindowsLanguageName = CultureInfo.CurrentUICulture.ThreeLetterWindowsLanguageName;
      if (string.Compare(threeLetterWindowsLanguageName, "CHS", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return Encoding.GetEncoding("hz-gb-2312");
      }
      if (string.Compare(threeLetterWindowsLanguageName, "CHT", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return Encoding.GetEncoding("big5");
      }
      return null;
    }

    /// <summary>
    /// IDataStore used by the OAuth flow that keeps each key and type pair as one file whose JSON
    /// content is encrypted with SEQUENCE.
    /// </summary>
    private class EncryptedFileDataStore : IDataStore
    {
      // Singleton completed Task.
      private static readonly Task CompletedTask = Task.FromResult(0);

      // Folder path.
      private readonly string folderPath;

      /// <summary>
      /// Constructs new file data store.
      /// </summary>
      /// <param name="folder">Folder path.</param>
      /// <param name="fullPath">Specifies whether the folder is a full disk path or it should be created in the user's folder.</param>
      public EncryptedFileDataStore(string folder, bool fullPath = false)
      {
        // With fullPath true, as every caller here passes, the folder is used as given; otherwise
        // it is placed under GetHomeDirectory. The folder is created if missing.
        folderPath = fullPath ? folder : Path.Combine(GetHomeDirectory(), folder);
        if (!Directory.Exists(folderPath))
        {
          Directory.CreateDirectory(folderPath);
        }
      }


      // Gets the current user's home directory.
      // This is a workaround for the security restrictions on Environment.GetFolderPath(). We need the
      // current user's directory, which could be environment variable AppData (for windows) or
      // environment variable HOME (for unix). If neither are available we are on an unsupported platform.
      private string GetHomeDirectory()
      {
        // APPDATA is used first; without it, XDG_DATA_HOME or HOME/.local/share is used with a
        // google-filedatastore subfolder, and with neither the platform is rejected.
        string folder = Environment.GetEnvironmentVariable("APPDATA");
        if (!string.IsNullOrEmpty(folder))
        {
          return folder;
        }
        string environmentVariable = Environment.GetEnvironmentVariable("HOME");
        if (!string.IsNullOrEmpty(environmentVariable))
        {
          string value = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
          if (string.IsNullOrEmpty(value))
          {
            value = Path.Combine(environmentVariable, ".local", "share");
          }
          return Path.Combine(value, "google-filedatastore");
        }
        throw new PlatformNotSupportedException("Relative FileDataStore paths not supported on this platform.");
      }

      /// <summary>
      /// Get the file path of a specific a given key.
      /// </summary>
      /// <typeparam name="T">The type to retrieve.</typeparam>
      /// <param name="key">Key.</param>
      /// <returns>the stored object.</returns>
      public Task<T> GetAsync<T>(string key)
      {
        if (string.IsNullOrEmpty(key))
        {
          throw new ArgumentException("Key MUST have a value");
        }

        // Results are delivered through a TaskCompletionSource, so errors surface when the task is
        // awaited rather than from the call itself.
        var tcs = new TaskCompletionSource<T>();
        var filePath = Path.Combine(folderPath, GenerateStoredKey(key, typeof(T)));
        if (File.Exists(filePath))
        {
          try
          {
            string contents = string.Empty;
            try
            {
              // A decryption failure leaves contents empty and it still goes to the deserializer;
              // any exception from deserializing is set on the task.
              contents = EncryptUtility.DecryptString(File.ReadAllText(filePath), SEQUENCE);
            }
            catch
            {
            }
            tcs.SetResult(NewtonsoftJsonSerializer.Instance.Deserialize<T>(contents));
          }
          catch (Exception ex)
          {
            tcs.SetException(ex);
          }
        }
        else
        {
          // A missing file gives default(T), which the OAuth flow reads as nothing stored for this
          // key.
          tcs.SetResult(default(T));
        }
        return tcs.Task;
      }

      /// <summary>
      /// Creates a unique stored key based on the key and the class type.
      /// </summary>
      /// <param name="key">The object key.</param>
      /// <param name="t">The type to store or retrieve.</param>
      /// <returns>A key identifying a .JSON file.</returns>
      public static string GenerateStoredKey(string key, Type t)
      {
        // The type's full name is put in front of the key, so one key can hold different types in
        // separate files.
        return t.FullName + "-" + key;
      }

      /// <summary>
      /// Stores the given value for the given key. It creates a new .JSON file named by the Key.
      /// </summary>
      /// <typeparam name="T">The type to store in the data store.</typeparam>
      /// <param name="key">The key.</param>
      /// <param name="value">The value to store in the data store.</param>
      public Task StoreAsync<T>(string key, T value)
      {
        if (string.IsNullOrEmpty(key))
        {
          throw new ArgumentException("Key MUST have a value");
        }
        // The value is serialized to JSON, then encrypted before writing, overwriting any earlier
        // file for the same key and type.
        var serialized = NewtonsoftJsonSerializer.Instance.Serialize(value);
        var filePath = Path.Combine(folderPath, GenerateStoredKey(key, typeof(T)));
        File.WriteAllText(filePath, EncryptUtility.EncryptString(serialized, SEQUENCE));
        return CompletedTask;
      }


      /// <summary>
      ///Deletes a .JSON file with the given key starting within the designated directory after prepending it with the full class name.
      /// </summary>
      public Task DeleteAsync<T>(string key)
      {
        if (string.IsNullOrEmpty(key))
        {
          throw new ArgumentException("Key MUST have a value");
        }
        var filePath = Path.Combine(folderPath, GenerateStoredKey(key, typeof(T)));
        // Deleting a key with no file is not an error.
        if (File.Exists(filePath))
        {
          File.Delete(filePath);
        }
        return CompletedTask;
      }

      /// <summary>
      /// Clears all values in the data store. This method deletes all files in the designated folder.
      /// </summary>
      public Task ClearAsync()
      {
        // The folder is deleted recursively and recreated empty, but only when it already existed.
        if (Directory.Exists(folderPath))
        {
          Directory.Delete(folderPath, true);
          Directory.CreateDirectory(folderPath);
        }
        return CompletedTask;
      }
    }
  }
}
