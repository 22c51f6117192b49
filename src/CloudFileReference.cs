/*
 * Tracks one file that may exist locally, on the server, or both, and moves it through FileStatus
 * as it is set locally or downloaded. Request runs PerformRequest as a coroutine on
 * Server.Instance. PerformRequest answers first from the local object, then from a static
 * URL-keyed cache shared by every instance, and otherwise downloads the URL with WWW and converts
 * the bytes. OnFileReady fires at the end of every path except when a transfer is already running,
 * so listeners must check Status or LocalObject to tell success from failure.
 */
using Parse;
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class CloudFileReference
{
    public CloudFileReference()
    {
        Status = FileStatus.Empty;
    }

    public CloudFileReference(string name, object localObj)
    {
        Filename = name;
        // Sets Status to LocalOnly and picks FileType from the object's runtime type.
        UpdateFile(localObj);
    }

    public CloudFileReference(string url)
    {
        URL = url;
        Status = FileStatus.ServerOnly;
    }
 
    public enum FileStatus
    {
        Empty,              // Doesn't exist anywhere, sorry cupcake
        LocalOnly,          // Only a local copy
        ServerOnly,         // Only a server copy
        Transfering,        // A transfer job has been initiated
        Syncronized,        // Local and Server are the same
        NotSet = Empty,
    }

    public enum SupportedType
    {
        ByteArray,          // Byte array local copy
        Texture2D,          // Texture2D local copy
    }

    public void UpdateFile(object newfile)
    {
        LocalObject = newfile;
        // Set before the type check, so null or unsupported objects still count as LocalOnly; an
        // unsupported type keeps the previous FileType.
        Status = FileStatus.LocalOnly;
        if (newfile is Texture2D)
        {
            FileType = SupportedType.Texture2D;
        }
        else if (newfile is byte[])
        {
            FileType = SupportedType.ByteArray;
        }
        else if (newfile != null)
        {
            Debug.LogError("File type " + newfile.GetType() + " isn't supported!");
        }
    }

    public void Request()
    {
        // The class is not a MonoBehaviour, so the coroutine is hosted on Server.Instance.
        Server.Instance.StartCoroutine(PerformRequest());
    }

    public void Cache()
    {
        if (string.IsNullOrEmpty(URL))
        {
            return;
        }
        // s_localFiles is static, so every reference with the same URL shares one cached object.
        if (s_localFiles.ContainsKey(URL))
        {
            s_localFiles[URL] = LocalObject;
        }
        else
        {
            s_localFiles.Add(URL, LocalObject);
        }
    }

    public event System.EventHandler OnFileReady;

    #region Helpers
    private IEnumerator PerformRequest()
    {
        if (string.IsNullOrEmpty(URL))
        {
            Debug.LogError("URL WAS EMPTY WHEN FILE REQUESTED!");
            if (OnFileReady != null)
            {
                OnFileReady(this, System.EventArgs.Empty);
            }
            yield break;
        }
        // Acts as an if: a transfer already in flight ends this request without raising
        // OnFileReady.
        while (Status == FileStatus.Transfering)
        {
            yield break;
        }
        if (Status == FileStatus.LocalOnly || Status == FileStatus.Syncronized)
        {
            if (OnFileReady != null)
            {
                OnFileReady(this, System.EventArgs.Empty);
            }
            yield break;
        }

        // A cached null entry falls through to a fresh download.
        if (s_localFiles.ContainsKey(URL))
        {
           LocalObject = s_localFiles[URL];
           if (LocalObject != null)
           {
               Status = FileStatus.Syncronized;
               if (OnFileReady != null)
               {
                   OnFileReady(this, System.EventArgs.Empty);
               }
               yield break;
           }
        }
        using (WWW file = new WWW(URL))
        {
            // Set before yielding, so a second Request made during the download stops early.
            Status = FileStatus.Transfering;
            yield return file;
            if (string.IsNullOrEmpty(file.error))
            {
                LocalObject = file.bytes;
                // Converting before Cache means the cache stores a Texture2D rather than raw bytes
                // when FileType is Texture2D.
                ConvertToLocalType();
                Cache();
                Status = FileStatus.Syncronized;
            }
            else
            {
                // On failure LocalObject keeps whatever it held before, and the event below still
                // fires.
                Status = FileStatus.ServerOnly;
            }
        }
        if (OnFileReady != null)
        {
            OnFileReady(this, System.EventArgs.Empty);
        }
    }

    public virtual void ConvertToLocalType()
    {
        switch (FileType)
        {
            case SupportedType.Texture2D:
                // The 32x32 size is only a starting size; LoadImage resizes the texture to the
                // decoded image. ByteArray has no case, so bytes stay as they are.
                Texture2D tex = new Texture2D(32, 32);
                tex.LoadImage(LocalObject as byte[]);
                LocalObject = tex;
                break;
        }
    }
    #endregion HELPERS

    #region PROPERTIES
    public Texture2D AsTexture
    {
        get 
        {
            return LocalObject as Texture2D;
        }
    }

    public byte[] Bytes
    {
        get
        {
            if (LocalObject is byte[])
            {
                return LocalObject as byte[];
            } 
            else if (LocalObject is Texture2D)
            {
                // Encodes a fresh PNG on each read, which matches the image/png that MimeType
                // gives for textures.
                return (LocalObject as Texture2D).EncodeToPNG();
            }
            else
            {
                // Anything that is neither bytes nor a texture, including null, yields an empty
                // array, never null.
                return new byte[0];
            }
        }
    }

    public string URL
    {
        get
        {
            return m_url;
        }
        set
        {
            m_url = value;
            // Every stored URL is upgraded from http to https. A null value throws, because
            // Replace is called on it.
            m_url = m_url.Replace("http://", "https://");
        }
    }

    public string MimeType
    {
        get
        {
            switch (FileType)
            {
                case SupportedType.Texture2D: return "image/png";
            }
            return string.Empty;
        }
    }

    public FileStatus Status
    {
        get;
        set;
    }

    public ParseFile ServerFile
    {
        get
        {
            return m_serverFile;
        }
        set { m_serverFile = value; }
    }
    #endregion PROPERTIES

    #region PRIVATE MEMBERS
    /// <summary>
    /// Static, so it is shared by all instances for the life of the process; entries are added or
    /// overwritten only by Cache.
    /// </summary>
    private static Dictionary<string, object> s_localFiles = new Dictionary<string,object>();
    public ParseFile m_serverFile;
    public object LocalObject;
    public string Filename = string.Empty;
    /// <summary>
    /// Defaults to Texture2D, so a URL-only reference turns downloads into textures unless this is
    /// changed.
    /// </summary>
    public SupportedType FileType = SupportedType.Texture2D;
    private string m_url = string.Empty;
    #endregion PRIVATE MEMBERS
}
