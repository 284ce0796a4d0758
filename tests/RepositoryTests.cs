/*
 * Tests the app's data classes directly, without the UI. It covers the file checks behind each
 * download flag, the catalogue sync and lookups, log-in and log-out with the content keys, the
 * mapping from response states to exceptions, and key lookup with no key stored. Files are written
 * to disk under the contents path rather than downloaded, so each flag is checked against exactly
 * the files placed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lip;
using Lip.RegisterSerial;
using UniRx;
using Xunit;

/// <summary>The rules of the app's own data classes: downloads, the catalogue, the credential and the keys.</summary>
public class RepositoryTests : AppTest
{
    /// <summary>
    /// Every item is 3 MB, which makes the expected sizes plain: an illust item is 3 MB, and VR
    /// plus its asset is 6 MB.
    /// </summary>
    static ContentInfo.Item Item(string id, params string[] files) => new ContentInfo.Item { ContentID = id, Size = 3 * 1024 * 1024, Files = new List<string>(files) };

    /// <summary>
    /// Creates the content folder first, then writes a one-character file into it.
    /// </summary>
    static void Place(string id, string file)
    {
        Directory.CreateDirectory(Path.Combine(DeviceInfoService.ContentsPath, id));
        File.WriteAllText(Path.Combine(DeviceInfoService.ContentsPath, id, file), "x");
    }

    [Fact]
    public void ContentInfoIsDownloadedOnlyWithEveryFileAndCountsTheAssetIntoVr()
    {
        // The sound item needs file a but only b is placed, so it is not downloaded. An asset
        // whose ID is a single space does not hold VR back.
        var info = new ContentInfo { Illust = Item("il", "a", "b"), Sound = Item("so", "a"), Vr = Item("vr", "a"), Asset = Item(" ", "a") };
        Place("il", "a");
        Place("il", "b");
        Place("so", "b");
        Place("vr", "a");
        Assert.True(info.IsIllustDownloaded);
        Assert.False(info.IsSoundDownloaded);
        Assert.True(info.IsVrDownloaded);
        Assert.EndsWith("/il/", info.Illust.BasePath);
        Assert.StartsWith("file://", info.Illust.BasePath);

        // Once the asset has a real ID, VR counts as downloaded only when the asset's file is
        // present too, and the asset's size is added to the VR size.
        info.Asset = Item("as", "a");
        Assert.False(info.IsVrDownloaded);
        Place("as", "a");
        Assert.True(info.IsVrDownloaded);
        Assert.Equal(3f, info.IllustDownloadSizeMB);
        Assert.Equal(6f, info.VrDownloadSizeMB);
    }

    [Fact]
    public void TheCatalogueIsStoredAndLookedUpByNumber()
    {
        ContentInfoData stored = null;
        // SyncFromServer is observable, so the test polls until its value arrives and then checks
        // the stored copy.
        ContentInfoRepository.SyncFromServer().Subscribe(d => stored = d);
        Until(() => stored != null, "catalogue");
        Assert.Equal(10, stored.Contents.Count);
        Assert.Equal(21, ContentInfoRepository.GetContent(21).Number);
        Assert.Equal("c21data", ContentInfoRepository.GetContentID(21));
        // Number 15 is not in the catalogue, so both lookups return null.
        Assert.Null(ContentInfoRepository.GetContent(15));
        Assert.Null(ContentInfoRepository.GetContentID(15));
        Assert.Equal(10, ContentInfoRepository.Instance.Refresh().Contents.Count);
    }

    [Fact]
    public void LogoutClearsTheCredentialAndTheKeysAtOnce()
    {
        var user = NewUser();
        var loggedIn = false;
        // Logging in through the API and then calling LoginAs also fills the content keys.
        Login.RequestAsync(new Login.Request { UserName = user.Name, Password = user.Password })
            .ContinueWith(r => CredentialDataRepository.LoginAs(r.Content.Identify))
            .Subscribe(ok => loggedIn = ok);
        Until(() => loggedIn, "log-in");
        Assert.True(CredentialDataRepository.IsLoggedIn);
        Assert.NotNull(ContentKeysDataRepository.Instance.Value.Keys);

        var logout = CredentialDataRepository.Logout();
        // Logout is already complete when it returns, and it clears the credential and the keys
        // together.
        Assert.True(logout.IsCompleted);
        Assert.False(CredentialDataRepository.IsLoggedIn);
        Assert.Null(CredentialDataRepository.Instance.Refresh().Identify);
        Assert.Null(ContentKeysDataRepository.Instance.Refresh().Keys);
    }

    [Fact]
    public void AResultThrowsWhatTheResponseThrowsForItsState()
    {
        // OK, COMPLETE and a null state pass without throwing. Each other state maps to its own
        // exception type, and an unknown state maps to RestInvalidRequestException.
        foreach (var state in new[] { "OK", "COMPLETE", null }) new RegisterSerial.Result { State = state }.ThrowIfError();
        Assert.Throws<RestUnauthorizedException>(() => new RegisterSerial.Result { State = "NoAuth" }.ThrowIfError());
        Assert.Throws<RestNGException>(() => new RegisterSerial.Result { State = "NG" }.ThrowIfError());
        Assert.Throws<RestInvalidException>(() => new RegisterSerial.Result { State = "Invalid" }.ThrowIfError());
        Assert.Throws<RestInvalidRequestException>(() => new RegisterSerial.Result { State = "Other" }.ThrowIfError());
    }

    [Fact]
    public void ThereIsNoRawKeyWithoutAKey()
    {
        // With no key stored, GetRawKey returns null.
        Assert.False(ContentKeysDataRepository.HasKey("c11data"));
        Assert.Null(ContentKeysDataRepository.GetRawKey("c11data", CredentialDataRepository.GetDecryptor()));
    }
}
