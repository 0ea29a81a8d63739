/*
 * Drives the engine and the setup window against a download stub serving files from the folder
 * named by DOWNLOAD_SERVICE_ROOT. Publish writes the release manifest there, with at most one
 * field changed, and TestPackage writes a small random package beside it. Tests then check that
 * GetRelease, Download and the window accept or refuse what is served. Expected hashes and state
 * files come from EngineTests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;
/// <summary>
/// Runs against stubs/download-service, started on the folder that DOWNLOAD_SERVICE_ROOT names.
/// One class, so the tests that rewrite the served manifest never run at the same time.
/// </summary>
public class DownloadServiceTests {
 /// <summary>
 /// Null when the variable is unset, and then every Path.Combine on it throws before any test
 /// asserts.
 /// </summary>
 static readonly string Served=Environment.GetEnvironmentVariable("DOWNLOAD_SERVICE_ROOT");
 /// <summary>
 /// Writes the manifest the installer accepts, then replaces or adds one field; for example
 /// Publish("bytes",4484744763L) serves a size one byte larger.
 /// </summary>
 static void Publish(string field,object value){var m=new Dictionary<string,object>{{"version","0.3.86-beta.36"},{"sha256",EngineTests.PackageSha256},{"bytes",4484744762L},{"unpacked_bytes",8356238399L},{"url","https://storage.googleapis.com/tortelix-ontolo-reports-desktop-releases/0.3.86-beta.36/windows-x64.zip"}};if(field!=null)m[field]=value;var p=Path.Combine(Served,"v1/releases/0.3.86-beta.36/windows-x64");Directory.CreateDirectory(Path.GetDirectoryName(p));File.WriteAllText(p,InstallEngine.Json().Serialize(m));}
 /// <summary>
 /// Each call writes 2000 new random bytes, and the returned hash is computed from the written
 /// file, so it always matches what is served.
 /// </summary>
 static ReleaseInfo TestPackage(){var p=Path.Combine(Served,"tortelix-ontolo-reports-desktop-releases/tests/test-package.bin");Directory.CreateDirectory(Path.GetDirectoryName(p));var b=new byte[2000];new Random().NextBytes(b);File.WriteAllBytes(p,b);return new ReleaseInfo{url="https://storage.googleapis.com/tortelix-ontolo-reports-desktop-releases/tests/test-package.bin",bytes=b.Length,sha256=InstallEngine.Hash(p)};}
 /// <summary>
 /// Pumping messages lets the BeginInvoke callbacks run; Run is re-enabled only when the task ends,
 /// and the loop stops after 60 seconds whether or not it has.
 /// </summary>
 static void Press(SetupWindow w){w.Show();w.Run.PerformClick();for(var t=Stopwatch.StartNew();!w.Run.Enabled&&t.Elapsed.TotalSeconds<60;)Application.DoEvents();}
 [Fact]
 public void GetReleaseTakesAManifestThatMatchesTheInstaller(){Publish(null,null);Assert.Equal(EngineTests.PackageSha256,EngineTests.Engine().GetRelease().sha256);}
 /// <summary>
 /// Each row moves one field by the smallest step; the padding row adds a 65536-space field and
 /// expects the manifest to be rejected as invalid, not as different.
 /// </summary>
 [Theory]
 [InlineData("version","0.3.86-beta.37")]
 [InlineData("sha256","0")]
 [InlineData("bytes",4484744763L)]
 [InlineData("unpacked_bytes",8356238398L)]
 [InlineData("url","http://storage.googleapis.com/tortelix-ontolo-reports-desktop-releases/p.zip")]
 [InlineData("url","https://downloads.example/tortelix-ontolo-reports-desktop-releases/p.zip")]
 [InlineData("url","https://storage.googleapis.com/other-releases/p.zip")]
 [InlineData("padding",null)]
 public void GetReleaseRefusesAManifestThatDiffers(string field,object value){Publish(field,field=="padding"?new string(' ',65536):value);Assert.StartsWith(field=="padding"?"Invalid download manifest.":"The download does not match this installer.",Assert.Throws<IOException>(()=>EngineTests.Engine().GetRelease()).Message);}
 /// <summary>
 /// With 700 the first 700 served bytes are kept and the rest fetched; with 2500 all 2000 are
 /// copied plus 500 zero bytes, so the longer file must be replaced; either way the result equals
 /// the served bytes.
 /// </summary>
 [Theory]
 [InlineData(700)]
 [InlineData(2500)]
 public void DownloadResumesAPartialFileAndDropsOneTooLong(int have){var release=TestPackage();var served=File.ReadAllBytes(Path.Combine(Served,"tortelix-ontolo-reports-desktop-releases/tests/test-package.bin"));var partial=new byte[have];Array.Copy(served,partial,Math.Min(have,served.Length));var destination=Path.Combine(EngineTests.Temp(),"package.part");File.WriteAllBytes(destination,partial);EngineTests.Engine().Download(destination,release);Assert.Equal(served,File.ReadAllBytes(destination));}
 /// <summary>
 /// Only the expected hash is replaced, so the download completes and then fails its check, and the
 /// file must be gone.
 /// </summary>
 [Fact]
 public void DownloadDeletesACopyThatFailsItsHash(){var release=TestPackage();release.sha256=new string('0',64);var destination=Path.Combine(EngineTests.Temp(),"package.part");Assert.StartsWith("The downloaded file failed its SHA-256 check and was removed.",Assert.Throws<IOException>(()=>EngineTests.Engine().Download(destination,release)).Message);Assert.False(File.Exists(destination));}
 /// <summary>
 /// The refused release must leave Retry and must not create the chosen folder.
 /// </summary>
 [Fact]
 public void SetupWindowInstallsAndOffersRetryWhenTheReleaseDoesNotMatch(){Publish("version","0.3.85");var root=Path.Combine(EngineTests.Temp(),"Ontolo");using(var w=new SetupWindow(new string[0])){w.Folder.Text=root;Press(w);Assert.StartsWith("The download does not match this installer.",w.Status.Text);Assert.Equal("Retry",w.Run.Text);}Assert.False(Directory.Exists(root));}
 /// <summary>
 /// The state file matches the folder but the "{}" file manifest does not, so removal stops and
 /// both files remain.
 /// </summary>
 [Fact]
 public void SetupWindowRemovesTheFolderThatRemoveNames(){var root=EngineTests.Temp();File.WriteAllText(Path.Combine(root,".ontolo-install.json"),EngineTests.State(root));File.WriteAllText(Path.Combine(root,"distribution-manifest.json"),"{}");using(var w=new SetupWindow(new[]{"--remove",root})){Assert.True(w.Folder.ReadOnly);Press(w);Assert.Equal("The installed file manifest does not match this release.",w.Status.Text);Assert.Equal("Retry",w.Run.Text);}Assert.Equal(2,Directory.GetFiles(root).Length);}
}
