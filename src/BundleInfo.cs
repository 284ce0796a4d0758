/*
 * Holds a bundle's file name and optional content id, and resolves its full path under the device
 * contents folder.
 */
using System.IO;

public class BundleInfo {
    public string Name {
        get;
        set;
    }

    public string Ccid {
        get;
        set;
    }

    public string FilePath {
        get {
            return Path.Combine(Lip.DeviceInfoService.ContentsPath, Name);
        }
    }
}
