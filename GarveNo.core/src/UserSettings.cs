/*
 * Holds the program's user options as public fields that XmlSerializer writes and reads as one XML
 * document, together with a list of document sync mappings that carry account names and passwords.
 * Save serializes the object to XML and, when m_encoded is set, passes the UTF-8 bytes through
 * reverse and Base64 before writing through a temporary file and a .bak copy. Load undoes those
 * steps, deserializes into a fresh instance and then copies every field into this one through
 * CopyFrom. The default constructor only sets the path, so a caller must call Load to read
 * anything.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;



namespace GarveNo.core {
  [XmlRoot("UserSettings")]
  public class UserSettings{
    [XmlElement] public string FILE_VERSION = "1.2.0";
    [XmlElement] public bool SYNCTASK_SHOWPROG = false;
    [XmlElement] public bool SYNCTASK_AUTOSYNC4 = true;
    [XmlElement] public bool SYNCTASK_MINPROGBOX = true;
    [XmlElement] public int SYNCTASK_INTERVAL = 5;
    [XmlElement] public bool SYNCTASK_ONFILECHANGE = true;
    [XmlElement] public int SYNCTASK_FILECHANGESYNCDELAY = 10;
    [XmlElement] public DateTime SYNCTASK_LASTSYNC = DateTime.MinValue;
    [XmlElement] public bool SYNCTASK_AUTODOCSYNC = true;

    [XmlElement] public string PROXY_SERVER = "";
    [XmlElement] public string PROXY_USERNAME = "";
    [XmlElement] public string PROXY_PASSWORD = "";
    [XmlElement] public string PROXY_DOMAIN = "";
    [XmlElement] public bool PROXY_ENABLED = false;
    [XmlElement] public bool PROXY_NONE = false;
    /// <summary>
    /// With no initializer this is 0 until a loaded file or a caller sets it.
    /// </summary>
    [XmlElement] public uint PROXY_PORT;
    [XmlElement] public string REGKEY_CODE = "";
    [XmlElement] public string REGKEY_NAME = "";
    [XmlElement] public string REGKEY_EMAIL = "";
    [XmlElement] public bool CHECK4BETAUPDATES = false;
    [XmlElement] public bool CHECK4UPDATES2 = true;
    [XmlElement] public bool USEZLIB = true;
    [XmlElement] public int GDATA_REQUEST_RETRY6 = 2;
    [XmlElement] public int GDATA_REQUEST_TIMEOUT = 120;
    [XmlElement] public bool USEUNSAFEHEADERS = false;
    [XmlElement] public bool USE_KEEPALIVE2 = true;
    [XmlElement] public DateTime LICENSE_CHECKPOINT2 = DateTime.MinValue;
    [XmlElement] public int MAX_LOG_SIZE_MB = 10;
    [XmlElement] public bool ENABLE_LOG = true;

    /// <summary>
    /// Each mapping is written as a DocumentSyncMapping element; the empty array default means
    /// lookups find no accounts rather than a null.
    /// </summary>
    [XmlArrayItem("DocumentSyncMapping", IsNullable = true)] public DocumentSyncMapping[] DocumentSyncMapping = new DocumentSyncMapping[] { };

    public string FilePath{
      get{
        return m_filePath;
      }
    }

    private string m_filePath = "";
    private bool m_encoded = true;

    /// <summary>
    /// Only builds the default path under the local application data folder; no file is read here.
    /// </summary>
    public UserSettings(){
      m_filePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Sample Vendor\docSync\settings.dat";
    }

    /// <summary>
    /// Reads the file at once; if it can't be opened, the field defaults stay in place.
    /// </summary>
    public UserSettings(string filePath){
      m_filePath = filePath;
      Load(filePath);
    }

    /// <summary>
    /// CopyFrom doesn't copy m_filePath, so FilePath stays as its empty initializer here.
    /// </summary>
    public UserSettings(UserSettings settings){
      CopyFrom(settings);
    }

    /// <summary>
    /// The first mapping counts as the default account whether or not it is enabled; null when the
    /// array is null or empty.
    /// </summary>
    public string GetDefaultGoogleUsername(){
      if(DocumentSyncMapping != null && DocumentSyncMapping.Length > 0){
        return DocumentSyncMapping[0].Username;
      }else{
        return null;
      }
    }

    /// <summary>
    /// Only enabled mappings whose username equals originalUsername under String.Compare
    /// (case-sensitive) get the new name and password, so disabled mappings keep the old
    /// credentials.
    /// </summary>
    public void UpdateGoogleAcountInfo(string originalUsername, string username, string password){
      if(DocumentSyncMapping != null && DocumentSyncMapping.Length > 0){
        foreach(DocumentSyncMapping fm in DocumentSyncMapping){
          if(fm.Enabled && String.Compare(fm.Username, originalUsername) == 0){
            fm.Username = username;
            fm.Password = password;
          }
        }
      }
    }

    /// <summary>
    /// Returns a username-to-password map from enabled mappings; when two enabled mappings share a
    /// username, the first one's password is kept.
    /// </summary>
    public Dictionary<string, string> GetUserAccountList(){
      Dictionary<string, string> userAccountList = new Dictionary<string, string>();
      if (DocumentSyncMapping != null && DocumentSyncMapping.Length > 0) {
        foreach (DocumentSyncMapping feedMapping in DocumentSyncMapping) {
          if (feedMapping.Enabled && !userAccountList.ContainsKey(feedMapping.Username)) {
            userAccountList.Add(feedMapping.Username, feedMapping.Password);
          }
        }
      }
      return userAccountList;
    }

    public string GetDefaultGooglePassword(){
      if(DocumentSyncMapping != null && DocumentSyncMapping.Length > 0){
        return DocumentSyncMapping[0].Password;
      }else{
        return null;
      }
    }

    /// <summary>
    /// A null array is treated as empty, and the array is rebuilt one element longer with the new
    /// mapping at the end.
    /// </summary>
    public void AddDocumentSyncMapping(DocumentSyncMapping feedMapping) {

      ArrayList docMaps= null;
      // add mapping
      if (DocumentSyncMapping != null) {
        docMaps = new ArrayList(DocumentSyncMapping);
      }else{
        docMaps = new ArrayList();
      }
      // A new mapping built from the argument is stored, not the caller's instance itself.
      DocumentSyncMapping fm = new DocumentSyncMapping(feedMapping);
      docMaps.Add(fm);
      DocumentSyncMapping = (DocumentSyncMapping[])docMaps.ToArray(typeof(DocumentSyncMapping));
    }

    /// <summary>
    /// FileShare.None makes the open fail while any other handle is open, and a missing file also
    /// fails; every exception becomes false.
    /// </summary>
    internal static bool CanReadFile(string filePath) {
      try {
        FileStream fStream = File.Open(filePath,
        FileMode.Open, FileAccess.Read, FileShare.None);
        fStream.Close();
        return true;
      } catch (Exception) {
        return false;
      }
    }

    public void Import(string filePath) {
      Load(filePath);
    }

    public void Load(){
      Load(m_filePath);
    }

    /// <summary>
    /// An unreadable file or empty content returns early and keeps the current values; a parse
    /// error propagates after the reader is closed.
    /// </summary>
    private void Load(string filePath){

      if (!CanReadFile(filePath))
        return;

      // A fresh instance receives the parsed values, so CopyFrom can replace every field in one
      // step.
      UserSettings userSettings = new UserSettings();
      //Loading user settings
      if (File.Exists(filePath)) {
        StreamReader streamReader = null;
        try {

          XmlSerializer serializer = new XmlSerializer(typeof(UserSettings));
          streamReader = new StreamReader(filePath);
          string xmlString = "";
          if(m_encoded){
            // Decodes the stored Base64 text and runs reverse on the bytes in place, matching the
            // steps Save takes before encoding.
            byte[] handmadeusersettingsdat = Convert.FromBase64String(streamReader.ReadToEnd());
            reverse(handmadeusersettingsdat);
            xmlString = Encoding.UTF8.GetString(handmadeusersettingsdat);
          }else{
            xmlString = streamReader.ReadToEnd();
          }
          if(xmlString.Length == 0){
            //Anything saved in the user settings path?
            //No user settings loaded - the defaults will be used which is embedded in the EXE
            return;
          }
          StringReader stringReader = new StringReader(xmlString);
          userSettings = (UserSettings)serializer.Deserialize(stringReader);
          // The .bak copy is only made after the content has deserialized without error.
          File.Copy(filePath, filePath + ".bak",true);
        } finally {
          if (streamReader != null)
            streamReader.Close();
        }
      }

      CopyFrom(userSettings);
    }

    /// <summary>
    /// Copies each serialized field; the mapping array reference is shared, so later changes to its
    /// elements show in both objects.
    /// </summary>
    public void CopyFrom(UserSettings settings){
      SYNCTASK_ONFILECHANGE = settings.SYNCTASK_ONFILECHANGE;
      SYNCTASK_FILECHANGESYNCDELAY = settings.SYNCTASK_FILECHANGESYNCDELAY;

      LICENSE_CHECKPOINT2 = settings.LICENSE_CHECKPOINT2;

      CHECK4BETAUPDATES = settings.CHECK4BETAUPDATES;

      ENABLE_LOG = settings.ENABLE_LOG;
      FILE_VERSION = settings.FILE_VERSION;
      PROXY_NONE = settings.PROXY_NONE;
      SYNCTASK_INTERVAL = settings.SYNCTASK_INTERVAL;
      SYNCTASK_LASTSYNC = settings.SYNCTASK_LASTSYNC;
      USE_KEEPALIVE2 = settings.USE_KEEPALIVE2;
      USEUNSAFEHEADERS = settings.USEUNSAFEHEADERS;
      USEZLIB = settings.USEZLIB;
      GDATA_REQUEST_RETRY6 = settings.GDATA_REQUEST_RETRY6;
      GDATA_REQUEST_TIMEOUT = settings.GDATA_REQUEST_TIMEOUT;
      CHECK4UPDATES2 = settings.CHECK4UPDATES2;
      REGKEY_CODE = settings.REGKEY_CODE;
      REGKEY_NAME = settings.REGKEY_NAME;
      REGKEY_EMAIL = settings.REGKEY_EMAIL;
      PROXY_ENABLED = settings.PROXY_ENABLED;
      PROXY_PASSWORD = settings.PROXY_PASSWORD;
      PROXY_USERNAME = settings.PROXY_USERNAME;
      PROXY_SERVER = settings.PROXY_SERVER;
      PROXY_PORT = settings.PROXY_PORT;
      PROXY_DOMAIN = settings.PROXY_DOMAIN;
      SYNCTASK_MINPROGBOX = settings.SYNCTASK_MINPROGBOX;
      SYNCTASK_AUTOSYNC4 = settings.SYNCTASK_AUTOSYNC4;
      SYNCTASK_SHOWPROG = settings.SYNCTASK_SHOWPROG;
      SYNCTASK_AUTODOCSYNC = settings.SYNCTASK_AUTODOCSYNC;
      MAX_LOG_SIZE_MB = settings.MAX_LOG_SIZE_MB;

      DocumentSyncMapping = settings.DocumentSyncMapping;
    }


    public void Save(){
      Save(m_filePath);
    }

    public void Save(string filePath){
      // Every saved file is stamped "2.2", overwriting whatever version was loaded or set before.
      FILE_VERSION = "2.2";
      XmlSerializer serializer = new XmlSerializer(typeof(UserSettings));
      StringBuilder xmlStr = new StringBuilder();

      StringWriter stringWriter = new StringWriter(xmlStr);
      serializer.Serialize(stringWriter, this);
      // With m_encoded set, the XML bytes go through reverse and then Base64, the order Load
      // undoes.
      byte[] handmadeStr = Encoding.UTF8.GetBytes(xmlStr.ToString());
      if(m_encoded){
        reverse(handmadeStr);
        String base64Str = Convert.ToBase64String(handmadeStr);
        handmadeStr = Encoding.UTF8.GetBytes(base64Str.ToCharArray());
      }

      // The temporary file sits in the target's own directory under a random name so it never
      // replaces an existing file.
      string tempPath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetRandomFileName() + ".tmp");
      using (FileStream fs = new FileStream(tempPath, FileMode.OpenOrCreate)) {
        fs.Write(handmadeStr, 0, handmadeStr.Length);
      }

      // The previous settings are kept as .bak before the new content overwrites the target.
      if(File.Exists(filePath)){
        File.Copy(filePath, filePath + ".bak", true);
      }
      File.Copy(tempPath, filePath, true);
      File.Delete(tempPath);
    }

    /// <summary>
    /// Works in place on the array passed in, swapping index i with its mirror index Length-(i+1).
    /// </summary>
    private void reverse(byte[] byteData){
      for(int i=0; i<byteData.Length; i++){
        byte temp = byteData[i];
        byteData[i] = byteData[byteData.Length-(i+1)];
        byteData[byteData.Length-(i+1)] = temp;
      }
    }
  }
}
